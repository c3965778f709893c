/*
 * Specializes the generic Pool for GameObjects so that pooled objects sit inactive in the pool and
 * become active when handed out. New and returned objects are deactivated, and Get activates
 * whatever the base Get returns. AutoGameObjectPrefabPool fills the pool by instantiating a
 * prefab, running an optional initialize callback on each new instance.
 */
using UnityEngine;

namespace Core.Utilities
{
    public class GameObjectPool : Pool<GameObject>
    {
        public GameObjectPool(System.Func<GameObject> factory, System.Action<GameObject> reset, int initialCapacity) : base(factory, reset, initialCapacity)
        {
        }

        public GameObjectPool(System.Func<GameObject> factory) : base(factory)
        {
        }

        public GameObjectPool(System.Func<GameObject> factory, int initialCapacity) : base(factory, initialCapacity)
        {
        }

        public override GameObject Get(System.Action<GameObject> resetOverride)
        {
            GameObject go =  base.Get(resetOverride);
            go.SetActive(true);
            return go;
        }

        protected override void ReturnToPoolInternal(GameObject element)
        {
            element.SetActive(false);
            base.ReturnToPoolInternal(element);
        }

        protected override GameObject AddNewElement()
        {
            GameObject t = base.AddNewElement();
            t.SetActive(false);
            return t;
        }
    }

    public class AutoGameObjectPrefabPool : GameObjectPool
    {
        protected readonly GameObject m_Prefab;
        protected readonly System.Action<GameObject> m_Initialize;
        private GameObject PrefabFactory()
        {
            var go = UnityEngine.Object.Instantiate(m_Prefab);
            if (m_Initialize != null)
            {
                m_Initialize(go);
            }

            return go;
        }

        public AutoGameObjectPrefabPool(GameObject prefab) : this(prefab, null, null, 0)
        {
        }

        public AutoGameObjectPrefabPool(GameObject prefab, System.Action<GameObject> initialize) : this(prefab, initialize, null, 0)
        {
        }

        public AutoGameObjectPrefabPool(GameObject prefab, System.Action<GameObject> initialize, System.Action<GameObject> reset) : this(prefab, initialize, reset, 0)
        {
        }

        public AutoGameObjectPrefabPool(GameObject prefab, int initialCapacity) : this(prefab, null, null, initialCapacity)
        {
        }

        /// <summary>
        /// PrefabFactory is an instance method and cannot be passed to the base constructor. The
        /// base therefore gets DummyFactory with capacity 0, and the real factory is set here.
        /// Growing only after m_Prefab and m_Factory are set makes any pre-created elements come
        /// from the prefab.
        /// </summary>
        public AutoGameObjectPrefabPool(GameObject prefab, System.Action<GameObject> initialize, System.Action<GameObject> reset, int initialCapacity) : base(DummyFactory, reset, 0)
        {
            m_Initialize = initialize;
            m_Prefab = prefab;
            m_Factory = PrefabFactory;

            if (initialCapacity > 0)
            {
                Grow(initialCapacity);
            }
        }
    }
}
