// Stand-in for Unity's script attributes, written for this project: markers only, except that
// RequireComponent is honoured by AddComponent and SerializeField by Instantiate.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] mTypes;

        public RequireComponent(params Type[] types)
        {
            mTypes = types;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }
}
