/*
 * Stores an enum value restored from serialized text, accepting only names or numbers that match a
 * defined member of the enum type.
 */
using System;

using UnityEngine;
using UnityEngine.Serialization;

namespace BellaVio.ControlPanel
{
    public partial class SimpleParameter
    {
        class ParameterEnum : SimpleParameter
        {
            object storedValue = null;

            public ParameterEnum(ControlPanelSerializer.SerializedParameter info, Type obj_type, bool isSerialized, Vector2 range, Action action) : base(info, obj_type, action)
            {
                IsSerialized = isSerialized;
                Range = range;

                // The store delegates are bound before Value is assigned because trySetValue
                // writes through _set; if info.value is rejected, storedValue stays null.
                _get = () => storedValue;
                _set = (value) => storedValue = value;
                Value = info.value;
            }

            public override object Value
            {
                set
                {
                    trySetValue(value.ToString());
                }
            }

            void trySetValue(string s)
            {
                try
                {
                    // Numeric text such as "42" parses but is refused unless a member has that
                    // value, and failures are only logged; no change callback is raised here.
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
