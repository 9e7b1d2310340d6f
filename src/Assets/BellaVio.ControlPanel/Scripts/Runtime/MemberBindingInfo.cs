using System;
using UnityEngine;

namespace BellaVio.ControlPanel
{
    // One inspector binding: an instance's member, or a static member of a type named by type
    [Serializable]
    public class MemberBindingInfo
    {
        public UnityEngine.Object instance;
        /// <summary>
        /// When not empty, this names the type for a static lookup and instance is ignored.
        /// Type.GetType resolves it, so types outside the calling assembly and mscorlib need an
        /// assembly-qualified name.
        /// </summary>
        public string type;
        public string member;
        public string displayPath;
        /// <summary>
        /// A zero vector means no range; RuntimeParameter.Create then falls back to a
        /// RangeAttribute on the member.
        /// </summary>
        public Vector2 range;
        public bool serializable = true;
    }

    [Serializable] public class MemberBindingInfoList : ReorderableList<MemberBindingInfo> { }
    [Serializable] public class MemberBindingInfoCanReadList : ReorderableList<MemberBindingInfo> { }
    [Serializable] public class MemberBindingInfoCanWriteList : ReorderableList<MemberBindingInfo> { }

    // A member as MemberBindingInfoHelper lists it, ordered by name
    public class DisplayInfo : IComparable<DisplayInfo>
    {
        public string name;
        public string typeName;
        public bool canRead;
        public bool canWrite;

        public DisplayInfo(string name, string typeName)
        {
            this.name = name;
            this.typeName = typeName;
        }

        /// <summary>
        /// Ordinal order, so capitals sort first: "Zoom" comes before "alpha". The name includes
        /// any AutoUI suffix.
        /// </summary>
        public int CompareTo(DisplayInfo other)
        {
            return string.CompareOrdinal(name, other.name);
        }
    }
}
