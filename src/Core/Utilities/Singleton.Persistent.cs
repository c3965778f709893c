/*
 * Extends Singleton so its game object survives scene loads once base Awake has run.
 */
using UnityEngine;

namespace Core.Utilities
{
    public class PersistentSingleton<T> : Singleton<T> where T : Singleton<T>
    {
        protected override void Awake()
        {
            base.Awake();

            DontDestroyOnLoad(gameObject);
        }
    }
}
