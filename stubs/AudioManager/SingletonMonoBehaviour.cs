// Stand-in for the singleton base classes of KanKikuchi AudioManager, written from this project's calls; not the package's code.
using System;
using UnityEngine;

namespace KanKikuchi.AudioManager
{
    /// <summary>A MonoBehaviour with a one-time Init, run by InitIfNeeded (from Awake or the first Instance access).</summary>
    public abstract class MonoBehaviourWithInit : MonoBehaviour
    {
        bool initialized;

        /// <summary>Runs Init once.</summary>
        public void InitIfNeeded()
        {
            if (initialized) return;
            initialized = true;
            Init();
        }

        /// <summary>One-time setup; base does nothing to set up.</summary>
        protected virtual void Init() { }

        protected virtual void Awake() => InitIfNeeded();
    }

    /// <summary>Marks a singleton that makes its own GameObject when the scene has none (the package's SE/BGM managers).</summary>
    internal interface ICreatesItself { }

    /// <summary>The one T in the scene.</summary>
    public abstract class SingletonMonoBehaviour<T> : MonoBehaviourWithInit where T : MonoBehaviourWithInit
    {
        static T instance;

        // The cached instance is forgotten when the scene is torn down (a destroyed one also compares equal to null).
        static SingletonMonoBehaviour() => Engine.Resetting += () => instance = null;

        /// <summary>The T of the scene, looked up on first access and initialised; null (with an error) if there is none.</summary>
        public static T Instance
        {
            get
            {
                if (instance != null) return instance;
                instance = (T)FindObjectOfType(typeof(T));
                if (instance == null && typeof(ICreatesItself).IsAssignableFrom(typeof(T)))
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                if (instance == null)
                {
                    Debug.LogError(typeof(T) + " is nothing");
                    return null;
                }
                instance.InitIfNeeded();
                return instance;
            }
        }

        /// <summary>The first T to wake becomes the instance and is initialised; a second one logs an error and destroys itself.</summary>
        protected override void Awake()
        {
            if (instance == null) instance = this as T;
            else if (!ReferenceEquals(instance, this))
            {
                Debug.LogError(typeof(T) + " is duplicated: " + name + " destroys itself");
                Destroy(this);
                return;
            }
            base.Awake();
        }
    }
}

namespace KanKikuchi
{
    // Zako.cs imports this namespace and uses nothing from it; one type makes the namespace exist.
    internal static class NamespaceMarker { }
}

namespace KanKikuchi.AudioManager.Example
{
    // BattleUnit.cs imports this namespace and uses nothing from it; one type makes the namespace exist.
    internal static class NamespaceMarker { }
}
