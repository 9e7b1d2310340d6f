using System;
using System.ComponentModel;

using UnityEngine;
using UnityEngine.Serialization;

namespace BellaVio.ControlPanel
{
    public partial class SimpleParameter
    {
        class ParameterSimple : SimpleParameter
        {
            Action<object> __set;

            //this is the real value,
            //it will be calculate after "_value.get" & the type convert
            object __value = null;

            //for callback
            string __v = "";
            string __vOld = "";
            bool _setup = false;

            public ParameterSimple(ControlPanelSerializer.SerializedParameter info, Type obj_type, bool isSerialized, Vector2 range, Action action) : base(info, obj_type, action)
            {
                // Choose a method to set value
                IsSerialized = isSerialized;
                Range = range;
                if (obj_type.Equals(typeof(float))) __set = ___set_simple<float>;
                else if (obj_type.Equals(typeof(int))) __set = ___set_simple<int>;
                else if (obj_type.Equals(typeof(bool))) __set = ___set_simple<bool>;
                else if (obj_type.Equals(typeof(string))) __set = ___set_simple<string>;
                else if (obj_type.Equals(typeof(Vector2))) __set = ___set_json<Vector2>;
                else if (obj_type.Equals(typeof(Vector3))) __set = ___set_json<Vector3>;
                else if (obj_type.Equals(typeof(Vector4))) __set = ___set_json<Vector4>;

                if (set2.Contains(obj_type)) isJsonSupported = true;

                _get = () => __value;
                _set = (value) => __value = value;
                if (obj_type.IsValueType) __value = Activator.CreateInstance(obj_type);
                Value = info.value;

                __v = __vOld = SerializedValue;
                _setup = true;
            }

            public override object Value
            {
                set
                {
                    __set(value);

                    // CallBack Value change event
                    if (!_setup) return;

                    if (SerializedValue != __v && onValueChanged != null)
                    {
                        __vOld = __v;
                        __v = SerializedValue;
                        onValueChanged();
                    }
                }
            }

            void ___set_simple<T>(object value)
            {
                try
                {
                    TypeConverter c = TypeDescriptor.GetConverter(typeof(T));
                    if (c != null)
                    {
                        T v = (T)c.ConvertFromString(value.ToString());
                        _set(v);
                    }
                }
                catch (Exception)
                {
                    // there's nothing that can / should be done
                    // if the value is not supported, like a wrongly typed entry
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
