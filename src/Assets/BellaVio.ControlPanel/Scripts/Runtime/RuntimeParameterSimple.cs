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
            Action<object> __set;

            public ParameterSimple(MemberInfo field, object obj, bool isSerialized, Vector2 range) : base(field, obj, -1)
            {
                // Choose a method to set value
                IsSerialized = isSerialized;
                Range = range;
                Type obj_type = MemberBindingInfoHelper.GetType(field);
                if (set1.Contains(obj_type)) __set = ___set_simple;
                else if (obj_type.Equals(typeof(Vector2))) __set = ___set_json<Vector2>;
                else if (obj_type.Equals(typeof(Vector3))) __set = ___set_json<Vector3>;
                else if (obj_type.Equals(typeof(Vector4))) __set = ___set_json<Vector4>;
                else if (obj_type.Equals(typeof(Color))) __set = ___set_json<Color>;

                if (set2.Contains(obj_type)) isJsonSupported = true;
            }

            public override object Value
            {
                set
                {
                    __set(value);
                }
            }

            void ___set_simple(object value)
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

            void ___set_json<T>(object value)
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
