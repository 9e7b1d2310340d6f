/*
 * Binds an enum-typed member and converts each written value to that enum by its text before
 * storing it.
 */
using System;
using System.Reflection;

using UnityEngine;

namespace BellaVio.ControlPanel
{
    public partial class RuntimeParameter
    {
        class ParameterEnum : RuntimeParameter
        {
            public ParameterEnum(MemberInfo field, object obj, bool isSerialized, Vector2 range) : base(field, obj, -1)
            {
                IsSerialized = isSerialized;
                Range = range;
            }

            public override object Value
            {
                set
                {
                    // The incoming value is reduced to text, so an enum value, a name string or
                    // numeric text are all handled by the same parse.
                    trySetValue(value.ToString());
                }
            }

            void trySetValue(string s)
            {
                try
                {
                    // Enum.Parse accepts member names and numeric text, so IsDefined is what
                    // rejects numbers with no named member: "42" parses but is refused with a
                    // warning when no member has that value. Unparseable text throws
                    // ArgumentException and is logged; in both cases the member keeps its value.
                    Enum parsedValue = (Enum)Enum.Parse(ValueType, s);

                    if (Enum.IsDefined(ValueType, parsedValue))
                    {
                        _set(parsedValue);
                    }
                    else
                        Debug.LogWarning(s + " is not an underlying value of the " + ValueType + " enumeration.");
                }
                catch (ArgumentException)
                {
                    Debug.LogWarning(s + " is not a member of the " + ValueType + " enumeration.");
                }
            }
        }
    }
}
