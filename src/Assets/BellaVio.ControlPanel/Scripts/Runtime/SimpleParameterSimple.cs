/*
 * Stores a float, int, bool, string or vector value restored from serialized text, and reports
 * changes by comparing the serialized text before and after each write. The constructor chooses a
 * converter, seeds the store and applies info.value without raising the callback. It then records
 * the starting text. Later writes through Value invoke onValueChanged only when SerializedValue
 * actually differs.
 */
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
            Action<object> setValue;

            //this is the real value,
            //it will be calculate after "_value.get" & the type convert
            object storedValue = null;

            //for callback
            string lastSerializedValue = "";
            /// <summary>
            /// The serialized text held before the most recent reported change.
            /// </summary>
            string oldSerializedValue = "";
            /// <summary>
            /// Set at the end of the constructor, so the initial assignment from info.value does
            /// not raise onValueChanged.
            /// </summary>
            bool _setup = false;

            public ParameterSimple(ControlPanelSerializer.SerializedParameter info, Type obj_type, bool isSerialized, Vector2 range, Action action) : base(info, obj_type, action)
            {
                // Choose a method to set value
                IsSerialized = isSerialized;
                Range = range;
                if (obj_type.Equals(typeof(float))) setValue = setSimple<float>;
                else if (obj_type.Equals(typeof(int))) setValue = setSimple<int>;
                else if (obj_type.Equals(typeof(bool))) setValue = setSimple<bool>;
                else if (obj_type.Equals(typeof(string))) setValue = setSimple<string>;
                else if (obj_type.Equals(typeof(Vector2))) setValue = setJson<Vector2>;
                else if (obj_type.Equals(typeof(Vector3))) setValue = setJson<Vector3>;
                else if (obj_type.Equals(typeof(Vector4))) setValue = setJson<Vector4>;

                if (jsonTypes.Contains(obj_type)) isJsonSupported = true;

                // _get and _set must exist before Value is assigned below. Value types start at
                // their default, e.g. 0 for int, so SerializedValue has something to format even
                // if info.value fails to convert.
                _get = () => storedValue;
                _set = (value) => storedValue = value;
                if (obj_type.IsValueType) storedValue = Activator.CreateInstance(obj_type);
                Value = info.value;

                lastSerializedValue = oldSerializedValue = SerializedValue;
                _setup = true;
            }

            public override object Value
            {
                set
                {
                    setValue(value);

                    // CallBack Value change event
                    if (!_setup) return;

                    // Comparing text filters out writes that leave the value unchanged: writing
                    // "1.50" to a float holding 1.5 gives "1.5" again and raises nothing. Without
                    // a callback, lastSerializedValue is not advanced.
                    if (SerializedValue != lastSerializedValue && onValueChanged != null)
                    {
                        oldSerializedValue = lastSerializedValue;
                        lastSerializedValue = SerializedValue;
                        onValueChanged();
                    }
                }
            }

            /// <summary>
            /// Conversion failures are swallowed, so a wrongly typed entry leaves the stored value
            /// as it was and no change is reported.
            /// </summary>
            void setSimple<T>(object value)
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

            /// <summary>
            /// Strings are parsed as JSON of T, values already of type T are stored as they are,
            /// and any other input is ignored.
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
