/*
 * Specializes the generic Pool for Unity components, so unused pooled components stay inactive in
 * the scene. Each component's game object is switched off when created or returned and switched on
 * when Get hands it out. It mirrors GameObjectPool but acts on the component's gameObject rather
 * than on the pooled item itself.
 */
using UnityEngine;

namespace Core.Utilities
{
    public class UnityComponentPool<T> : Pool<T> where T : Component
    {
        public UnityComponentPool(System.Func<T> factory, System.Action<T> reset, int initialCapacity) : base(factory, reset, initialCapacity)
        {
        }

        public UnityComponentPool(System.Func<T> factory) : base(factory)
        {
        }

        public UnityComponentPool(System.Func<T> factory, int initialCapacity) : base(factory, initialCapacity)
        {
        }

        public override T Get(System.Action<T> resetOverride)
        {
            T t = base.Get(resetOverride);
            t.gameObject.SetActive(true);
            return t;
        }

        protected override void ReturnToPoolInternal(T element)
        {
            element.gameObject.SetActive(false);
            base.ReturnToPoolInternal(element);
        }

        protected override T AddNewElement()
        {
            T t = base.AddNewElement();
            t.gameObject.SetActive(false);
            return t;
        }
    }
}
