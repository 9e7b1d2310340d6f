/*
 * Binds a DropDownList member so that writing Value selects an option by its text instead of
 * replacing the list.
 */
using System;
using System.Reflection;

using UnityEngine;
using UnityEngine.Serialization;

namespace BellaVio.ControlPanel
{
    public partial class RuntimeParameter
    {
        class ParameterDropDown : RuntimeParameter
        {
            public ParameterDropDown(MemberInfo field, object obj, bool isSerialized, Vector2 range) : base(field, obj, -1)
            {
                IsSerialized = isSerialized;
                Range = range;
            }

            public override object Value
            {
                set
                {
                    // Any value is turned into text with ToString and matched exactly against the
                    // options.
                    trySetValue(value.ToString());
                }
            }

            void trySetValue(string s)
            {
                try
                {
                    DropDownList ddl = _get() as DropDownList;
                    int i = ddl.FindIndex((x) => x == s);
                    // The selection changes only on an exact match; a missing option throws inside
                    // the try and is logged, leaving index unchanged.
                    ddl.index = 0 <= i ? i : throw new ArgumentException(s);
                }
                catch (ArgumentException)
                {
                    Debug.LogWarning(s + " is not a member of the " + ValueType + " enumeration.");
                }
            }
        }
    }
}
