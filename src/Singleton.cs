/*
 * Gives each derived type T one static instance: reading Instance creates a persistent GameObject
 * with T when none exists, Awake destroys later duplicates, and OnDestroy frees the slot only for
 * the registered instance.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject obj = new GameObject(typeof(T).Name);
                instance = obj.AddComponent<T>();
                DontDestroyOnLoad(obj);
            }
            return instance;
        }
        set
        {
            instance = value;
        }
    }

    public static bool InstanceExists
    {
        get
        {
            return instance != null;
        }
    }

    /// <summary>
    /// Subclasses overriding Awake or OnDestroy need to call these bases to keep that registration.
    /// </summary>
    protected virtual void Awake()
    {
        if (InstanceExists)
        {
            Destroy(gameObject);
            return;
        }

        instance = (T)this;
    }

    protected virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
