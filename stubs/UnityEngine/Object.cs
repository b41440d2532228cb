// Stand-in for Unity's UnityEngine.Object, written for this project: names, the rule that a
// destroyed object equals null, Destroy and Instantiate (a clone made as Unity makes one).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object. Once destroyed (at the end of the frame of Destroy) it compares
    /// equal to null and converts to false.
    /// </summary>
    public class Object
    {
        private static int mLastId;
        private static readonly Dictionary<Type, List<FieldInfo>> mFields = new Dictionary<Type, List<FieldInfo>>();

        internal readonly int mId = ++mLastId;
        internal bool mDestroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object o)
        {
            return null != (object)o && !o.mDestroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aLive = a;
            bool bLive = b;
            return aLive && bLive ? ReferenceEquals(a, b) : aLive == bLive;
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : null == other && mDestroyed;
        }

        public override int GetHashCode()
        {
            return mId;
        }

        /// <summary>
        /// At the end of this frame, or t seconds of game time later: a GameObject goes with its
        /// children, a component leaves its object.
        /// </summary>
        public static void Destroy(Object obj, float t = 0)
        {
            Engine.Destroy(obj, t);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original);
        }

        /// <summary>
        /// Clones the hierarchy of a GameObject (or of a component's object) as a live scene root
        /// named "NAME(Clone)" with the original's world pose, copies the serialized fields with
        /// references into the hierarchy pointed at their copies, then runs Awake.
        /// </summary>
        private static Object Clone(Object original)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var components = new List<Component>();
            GameObject copy = CloneTree(source, null, map, components);
            copy.name = source.name + "(Clone)";
            copy.transform.localPosition = source.transform.position;
            copy.transform.localRotation = source.transform.rotation;
            foreach (Component c in components)
            {
                CopyFields(c, map[c], map, 0);
            }
            Engine.AwakeTree(copy);
            return (Object)map[original];
        }

        /// <summary>
        /// New objects and fresh components (field initializers run) for the whole tree.
        /// </summary>
        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map, List<Component> components)
        {
            var copy = new GameObject(source.name) { mActive = source.mActive };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.mComponents)
            {
                if (!(c is Transform))
                {
                    var fresh = (Component)Activator.CreateInstance(c.GetType());
                    fresh.mGameObject = copy;
                    copy.mComponents.Add(fresh);
                    map[c] = fresh;
                    components.Add(c);
                }
            }
            foreach (Transform child in source.transform.mChildren)
            {
                CloneTree(child.gameObject, copy.transform, map, components);
            }
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in Fields(source.GetType()))
            {
                f.SetValue(target, Copy(f.GetValue(source), map, depth));
            }
        }

        /// <summary>
        /// Engine objects are remapped into the clone, arrays and lists are new ones, [Serializable]
        /// class objects are copied deep (Unity stops at depth 10).
        /// </summary>
        private static object Copy(object value, Dictionary<object, object> map, int depth)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out object mapped) ? mapped : o;
            }
            if (null == value || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            if (value is Array array)
            {
                Array a = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    a.SetValue(Copy(array.GetValue(i), map, depth), i);
                }
                return a;
            }
            if (depth > 10)
            {
                return null;
            }
            object copy = Activator.CreateInstance(value.GetType(), true);
            if (copy is IList list)
            {
                foreach (object e in (IList)value)
                {
                    list.Add(Copy(e, map, depth));
                }
            }
            else
            {
                CopyFields(value, copy, map, depth + 1);
            }
            return copy;
        }

        /// <summary>
        /// The fields Unity serializes: public or [SerializeField], not readonly or [NonSerialized],
        /// of a type it can store. Cached per type.
        /// </summary>
        private static List<FieldInfo> Fields(Type type)
        {
            if (!mFields.TryGetValue(type, out List<FieldInfo> fields))
            {
                fields = new List<FieldInfo>();
                for (Type t = type; typeof(Object) != t && typeof(object) != t; t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
                        {
                            fields.Add(f);
                        }
                    }
                }
                mFields[type] = fields;
            }
            return fields;
        }

        private static bool Serializable(Type t)
        {
            if (t.IsArray)
            {
                return Serializable(t.GetElementType());
            }
            if (t.IsGenericType && typeof(List<>) == t.GetGenericTypeDefinition())
            {
                return Serializable(t.GetGenericArguments()[0]);
            }
            return t.IsValueType || typeof(string) == t || typeof(Object).IsAssignableFrom(t)
                || (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System"));
        }
    }
}
