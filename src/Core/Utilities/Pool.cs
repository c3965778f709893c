using System.Collections.Generic;

namespace Core.Utilities
{
    /// <summary>
    /// Keeps spare elements and hands them out; Get makes a new one when no spare is left and runs
    /// the reset on the element it hands out.
    /// </summary>
    public class Pool<T>
    {
        protected System.Func<T> m_Factory;
        protected readonly System.Action<T> m_Reset;
        protected readonly List<T> m_Available = new List<T>();

        public Pool(System.Func<T> factory, System.Action<T> reset, int initialCapacity)
        {
            m_Factory = factory;
            m_Reset = reset;
            Grow(initialCapacity);
        }

        public Pool(System.Func<T> factory) : this(factory, null, 0)
        {
        }

        public Pool(System.Func<T> factory, int initialCapacity) : this(factory, null, initialCapacity)
        {
        }

        /// <summary>
        /// Stands in for a factory that is set after the base constructor has run.
        /// </summary>
        public static T DummyFactory()
        {
            return default(T);
        }

        public void Grow(int count)
        {
            for (int i = 0; i < count; i++)
            {
                m_Available.Add(AddNewElement());
            }
        }

        public T Get()
        {
            return Get(m_Reset);
        }

        public virtual T Get(System.Action<T> resetOverride)
        {
            if (m_Available.Count == 0)
            {
                Grow(1);
            }
            int last = m_Available.Count - 1;
            T element = m_Available[last];
            m_Available.RemoveAt(last);
            if (resetOverride != null)
            {
                resetOverride(element);
            }
            return element;
        }

        public void ReturnToPool(T element)
        {
            ReturnToPoolInternal(element);
        }

        protected virtual void ReturnToPoolInternal(T element)
        {
            m_Available.Add(element);
        }

        protected virtual T AddNewElement()
        {
            return m_Factory();
        }
    }
}
