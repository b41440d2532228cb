// Stand-in for Unity's Component, Behaviour and MonoBehaviour, written for this project: the
// owner object, the component searches, enabled and coroutines.
using System.Collections;

namespace UnityEngine
{
    /// <summary>
    /// A part of a GameObject; the searches go to its object.
    /// </summary>
    public class Component : Object
    {
        internal GameObject mGameObject;

        public GameObject gameObject => mGameObject;

        public Transform transform => mGameObject.transform;

        public override string name
        {
            get => mGameObject.name;
            set => mGameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return mGameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return mGameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return mGameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    /// <summary>
    /// A component that can be switched off.
    /// </summary>
    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    /// <summary>
    /// Base of the game's scripts. The engine finds their Awake, Start, Update and the other
    /// messages by name.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool mAwoken;
        internal bool mStarted;

        /// <summary>
        /// Runs the routine to its first yield now; it ends with its object.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (null != routine)
            {
                routine.mDone = true;
            }
        }
    }
}
