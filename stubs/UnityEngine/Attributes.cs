// Stand-in for the Unity engine: the attributes the game's code carries. RequireComponent is
// honoured by AddComponent; SerializeField and NonSerialized drive Instantiate and blank filling.
using System;

namespace UnityEngine
{
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    public sealed class HideInInspector : Attribute { }

    // Not Unity API: marks an engine-side serialized field that blank filling fills (a placeholder
    // for what a prefab would always hold, e.g. ScrollRect.content).
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class BlankFill : Attribute { }
}
