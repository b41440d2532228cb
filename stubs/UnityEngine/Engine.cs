// Stand-in for the Unity player loop, written for this project: the player registers scene
// builders and runs frames; this calls the scripts' messages in Unity's order, destroys objects
// at the end of a frame and switches scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop. A frame: time and input advance; Start; posted actions; FixedUpdate and the
    /// physics overlaps per fixed step; Update; coroutines; LateUpdate; camera messages;
    /// end-of-frame coroutines; destroyed objects leave; a pending scene switch happens.
    /// </summary>
    public static partial class Engine
    {
        private static readonly Dictionary<string, Action> mScenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> mMethods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly List<(Object, double)> mDoomed = new List<(Object, double)>();
        private static List<Action> mPosted = new List<Action>();
        private static bool mBuilding;
        private static string mNextScene;
        private static AsyncOperation mNextOperation;

        public static TextWriter Output = Console.Out;

        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// Every live object (roots and children, active or not), in creation order; prefabs are
        /// not in it.
        /// </summary>
        public static List<GameObject> SceneObjects { get; } = new List<GameObject>();

        internal static string SceneName { get; private set; } = "";

        public static void Print(string line)
        {
            Output.WriteLine(line);
        }

        public static void RegisterScene(string name, Action build)
        {
            mScenes[name] = build;
        }

        public static void LoadFirstScene(string name)
        {
            RequestScene(name, false);
            SwitchScene();
        }

        /// <summary>
        /// Runs action in the next frame, after its Start calls and before its updates, where
        /// input and the services' answers arrive.
        /// </summary>
        public static void Post(Action action)
        {
            mPosted.Add(action);
        }

        public static void ApplicationPause(bool paused)
        {
            foreach (MonoBehaviour b in Behaviours())
            {
                if (Runs(b))
                {
                    Call(b, "OnApplicationPause", paused);
                }
            }
        }

        /// <summary>
        /// Makes go and its children an asset: out of the scene, never awoken or updated.
        /// </summary>
        public static void MarkPrefab(GameObject go)
        {
            go.mAsset = true;
            SceneObjects.Remove(go);
            foreach (Transform child in go.transform.mChildren)
            {
                MarkPrefab(child.gameObject);
            }
        }

        public static void Frame()
        {
            Time.Advance();
            Input.NextFrame();
            foreach (MonoBehaviour b in Behaviours())
            {
                if (!b.mStarted && Runs(b))
                {
                    b.mStarted = true;
                    Call(b, "Start");
                }
            }
            List<Action> posted = mPosted;
            mPosted = new List<Action>();
            foreach (Action a in posted)
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Report(e, a.Method.DeclaringType, a.Method.Name);
                }
            }
            while (Time.NextFixedStep())
            {
                Broadcast("FixedUpdate");
                Overlaps();
            }
            Broadcast("Update");
            RunCoroutines(false);
            Broadcast("LateUpdate");
            foreach (GameObject go in SceneObjects.ToArray())
            {
                Camera camera = go.GetComponent<Camera>();
                if (null != camera && camera.enabled && go.IsLive)
                {
                    foreach (string message in new[] { "OnPreCull", "OnPreRender", "OnPostRender" })
                    {
                        foreach (Component c in go.mComponents.ToArray())
                        {
                            if (c is MonoBehaviour b && Runs(b))
                            {
                                Call(b, message);
                            }
                        }
                    }
                }
            }
            RunCoroutines(true);
            // What an OnDestroy destroys joins this loop.
            for (int i = 0; i < mDoomed.Count; i++)
            {
                (Object o, double due) = mDoomed[i];
                if (Time.mTime >= due - 1e-5)
                {
                    mDoomed.RemoveAt(i--);
                    Kill(o);
                }
            }
            SwitchScene();
        }

        /// <summary>
        /// Schedules a switch at the end of the frame (after a few frames of progress when async);
        /// an unknown name is logged and gives an operation that never completes.
        /// </summary>
        internal static AsyncOperation RequestScene(string name, bool async)
        {
            var operation = new AsyncOperation();
            if (mScenes.ContainsKey(name))
            {
                mNextScene = name;
                mNextOperation = async ? operation : null;
            }
            else
            {
                Print("log: Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            }
            return operation;
        }

        private static void SwitchScene()
        {
            if (null == mNextScene)
            {
                return;
            }
            AsyncOperation operation = mNextOperation;
            if (null != operation && operation.mSteps < 3)
            {
                operation.mSteps++;
                return;
            }
            string name = mNextScene;
            mNextScene = null;
            mNextOperation = null;
            foreach (GameObject go in SceneObjects.ToArray())
            {
                if (null == go.transform.parent)
                {
                    Kill(go);
                }
            }
            Build(name);
            if (null != operation)
            {
                operation.mSteps = 4;
            }
        }

        /// <summary>
        /// Runs the scene's builder with Awake held back, then Awake for the whole scene, then
        /// prints "scene NAME".
        /// </summary>
        private static void Build(string name)
        {
            SceneName = name;
            mBuilding = true;
            try
            {
                mScenes[name]();
            }
            catch (Exception e)
            {
                Report(e, mScenes[name].Method.DeclaringType, mScenes[name].Method.Name);
            }
            mBuilding = false;
            foreach (GameObject go in SceneObjects.ToArray())
            {
                AwakeTree(go);
            }
            Print("scene " + name);
        }

        /// <summary>
        /// Killed at the end of the frame in which t seconds of game time have passed (this
        /// frame when t is 0).
        /// </summary>
        internal static void Destroy(Object obj, float t)
        {
            if (null != (object)obj)
            {
                mDoomed.Add((obj, Time.mTime + t));
            }
        }

        /// <summary>
        /// OnDestroy for the awoken behaviours, then the object (with its children) or component
        /// is gone. Prefab assets and transforms are not destroyed.
        /// </summary>
        private static void Kill(Object o)
        {
            if (o.mDestroyed || o is Transform)
            {
                return;
            }
            if (o is GameObject go)
            {
                if (go.mAsset)
                {
                    return;
                }
                Transform[] tree = go.GetComponentsInChildren<Transform>(true);
                foreach (Transform t in tree)
                {
                    foreach (Component c in t.gameObject.mComponents.ToArray())
                    {
                        if (c is MonoBehaviour b && b.mAwoken)
                        {
                            Call(b, "OnDestroy");
                        }
                    }
                }
                foreach (Transform t in tree)
                {
                    SceneObjects.Remove(t.gameObject);
                    t.gameObject.mDestroyed = true;
                    t.gameObject.mComponents.ForEach(c => c.mDestroyed = true);
                }
                go.transform.mParent?.mChildren.Remove(go.transform);
            }
            else if (o is Component component)
            {
                if (component is MonoBehaviour b && b.mAwoken)
                {
                    Call(b, "OnDestroy");
                }
                component.gameObject.mComponents.Remove(component);
            }
            o.mDestroyed = true;
            StopDeadCoroutines();
        }

        internal static void ActivityChanged(GameObject go, bool wasActive)
        {
            if (!wasActive && go.activeInHierarchy)
            {
                AwakeTree(go);
            }
            else if (wasActive && !go.activeInHierarchy)
            {
                StopDeadCoroutines();
            }
        }

        /// <summary>
        /// Awake for the behaviours of a live object and its active children, unless a scene is
        /// being built.
        /// </summary>
        internal static void AwakeTree(GameObject go)
        {
            foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>())
            {
                Awaken(b);
            }
        }

        internal static void Awaken(MonoBehaviour b)
        {
            if (!mBuilding && !b.mAwoken && b.gameObject.IsLive)
            {
                b.mAwoken = true;
                Call(b, "Awake");
            }
        }

        /// <summary>
        /// Calls a message method (public or private, here or in a base class) if the behaviour has
        /// one; a returned IEnumerator becomes a coroutine. An exception is logged, not thrown.
        /// </summary>
        internal static void Call(MonoBehaviour b, string name, params object[] args)
        {
            Type type = b.GetType();
            if (!mMethods.TryGetValue((type, name), out MethodInfo method))
            {
                for (Type t = type; null == method && typeof(MonoBehaviour) != t; t = t.BaseType)
                {
                    method = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                        m => m.Name == name && m.GetParameters().Length <= 1);
                }
                mMethods[(type, name)] = method;
            }
            if (null == method)
            {
                return;
            }
            try
            {
                object result = method.Invoke(b, 0 == method.GetParameters().Length ? null : args);
                if (result is IEnumerator routine)
                {
                    b.StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Report(e is TargetInvocationException ? e.InnerException : e, type, name);
            }
        }

        /// <summary>
        /// Logs a script's exception as Unity does and lets the run go on.
        /// </summary>
        private static void Report(Exception e, Type type, string method)
        {
            if (type.Name.StartsWith("<") && null != type.DeclaringType)
            {
                method = Inner(type.Name).Length > 0 ? Inner(type.Name) : method;
                type = type.DeclaringType;
            }
            method = method.StartsWith("<") ? Inner(method) : method;
            Print("log: EXCEPTION " + e.GetType().Name + ": " + e.Message + " (" + type.Name + "." + method + ")");
        }

        private static string Inner(string generatedName)
        {
            return generatedName.Substring(1, generatedName.IndexOf('>') - 1);
        }

        private static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in SceneObjects)
            {
                foreach (Component c in go.mComponents)
                {
                    if (c is MonoBehaviour b)
                    {
                        list.Add(b);
                    }
                }
            }
            return list;
        }

        private static bool Runs(MonoBehaviour b)
        {
            return b.enabled && !b.mDestroyed && b.gameObject.IsLive;
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.mStarted && Runs(b))
                {
                    Call(b, message);
                }
            }
        }
    }
}
