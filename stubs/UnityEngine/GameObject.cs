// Stand-in for Unity's GameObject, written for this project: components, activation (with
// Awake on first activation), component searches and SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A scene object: a Transform plus components. New objects join the live scene.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal bool mActive = true;
        internal bool mAsset;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { mGameObject = this };
            mComponents.Add(transform);
            Engine.SceneObjects.Add(this);
        }

        public Transform transform { get; }

        public GameObject gameObject => this;

        public bool activeSelf => mActive;

        public bool activeInHierarchy => mActive && (null == transform.mParent || transform.mParent.gameObject.activeInHierarchy);

        /// <summary>
        /// Active, in the scene (not a prefab asset) and not destroyed: its behaviours run.
        /// </summary>
        internal bool IsLive => !mAsset && !mDestroyed && activeInHierarchy;

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            mActive = value;
            Engine.ActivityChanged(this, was);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// Adds the [RequireComponent] types first; Awake at once on a live object outside a scene
        /// build.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in r.mTypes)
                {
                    if (null == GetComponent(needed))
                    {
                        AddComponent(needed);
                    }
                }
            }
            var c = (Component)Activator.CreateInstance(type);
            c.mGameObject = this;
            mComponents.Add(c);
            if (c is MonoBehaviour b)
            {
                Engine.Awaken(b);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return mComponents.Find(type.IsInstanceOfType);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        /// <summary>
        /// Depth first, this object included; inactive objects only when asked.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                foreach (Component c in mComponents)
                {
                    if (c is T t)
                    {
                        found.Add(t);
                    }
                }
                foreach (Transform child in transform.mChildren)
                {
                    child.gameObject.Collect(found, includeInactive);
                }
            }
        }

        /// <summary>
        /// Calls the named method (public or not) with value on every behaviour of this object that
        /// has one; an inactive object gets nothing.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            if (activeInHierarchy)
            {
                foreach (Component c in mComponents.ToArray())
                {
                    if (c is MonoBehaviour b)
                    {
                        Engine.Call(b, methodName, value);
                    }
                }
            }
        }
    }
}
