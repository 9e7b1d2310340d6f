/*
 * Binds members of primitive, string, vector and color types, converting each written value from
 * text or JSON to the member's type before storing it.
 */
using System;
using System.ComponentModel;
using System.Reflection;

using UnityEngine;

namespace BellaVio.ControlPanel
{
    public partial class RuntimeParameter
    {
        class ParameterSimple : RuntimeParameter
        {
            Action<object> setValue;

            public ParameterSimple(MemberInfo field, object obj, bool isSerialized, Vector2 range) : base(field, obj, -1)
            {
                // Choose a method to set value
                IsSerialized = isSerialized;
                Range = range;
                // setValue is chosen once here: simpleTypes go through TypeConverter and the four
                // JSON types through JsonUtility. isJsonSupported makes SerializedValue emit JSON
                // for the JSON types.
                Type obj_type = MemberBindingInfoHelper.GetType(field);
                if (simpleTypes.Contains(obj_type)) setValue = setSimple;
                else if (obj_type.Equals(typeof(Vector2))) setValue = setJson<Vector2>;
                else if (obj_type.Equals(typeof(Vector3))) setValue = setJson<Vector3>;
                else if (obj_type.Equals(typeof(Vector4))) setValue = setJson<Vector4>;
                else if (obj_type.Equals(typeof(Color))) setValue = setJson<Color>;

                if (jsonTypes.Contains(obj_type)) isJsonSupported = true;
            }

            public override object Value
            {
                set
                {
                    // Only the setter is overridden; reads still go through the inherited _get.
                    setValue(value);
                }
            }

            /// <summary>
            /// The value is turned into text and parsed back with the member type's converter, e.g.
            /// the string "2.5" for a float member stores 2.5f; a conversion failure is logged and
            /// the member keeps its value.
            /// </summary>
            void setSimple(object value)
            {
                try
                {
                    Type t = MemberBindingInfoHelper.GetType(member);
                    TypeConverter c = TypeDescriptor.GetConverter(t);
                    if (c != null)
                    {
                        object v = c.ConvertFromString(value.ToString());
                        _set(v);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e.Message + "\n" + e.StackTrace);
                }
            }

            /// <summary>
            /// A string is parsed as JSON of T, a value already of type T is stored directly, and
            /// anything else is ignored.
            /// </summary>
            void setJson<T>(object value)
            {
                if (value is string)
                {
                    T v = JsonUtility.FromJson<T>(value as string);
                    _set(v);
                }
                else if (value is T) _set(value);
            }
        }
    }
}
