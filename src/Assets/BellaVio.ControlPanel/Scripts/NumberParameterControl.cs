/*
 * Binds one IParameterizable number or vector to TextMeshPro input fields and sliders. Setup picks
 * a layout by value type, registers listeners that write edits back into the parameter, and queues
 * closures in layout_actions that Update runs every frame to copy the current value into the
 * widgets. With a range, sliders map directly onto the value. Without one, a slider acts as a
 * spring-back jog control whose offset keeps adding to the value while it is held. Vector
 * components are read and written by reflection over the struct's non-constant public fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BellaVio.ControlPanel
{
    public class NumberParameterControl : MonoBehaviour
    {
        public TMP_InputField fieldSingle;
        public TMP_InputField fieldX;
        public TMP_InputField fieldY;
        public TMP_InputField fieldZ;
        public TMP_InputField fieldW;

        public Slider sliderX;
        public Slider sliderY;
        public Slider sliderZ;
        public Slider sliderW;

        public Image[] rangeImage;

        /// <summary>
        /// Closures run by Update each frame. They both refresh widgets from the parameter and
        /// apply pending jog-slider deltas.
        /// </summary>
        private List<Action> layout_actions = new();

        private void Update()
        {
            if (gameObject.activeSelf)
            {
                layout_actions.ForEach(action => action());
            }
        }

        public void Setup(IParameterizable param)
        {
            if (param.ValueType == typeof(Vector2))
            {
                SetupVector<Vector2>(param);
            }
            else if (param.ValueType == typeof(Vector3))
            {
                SetupVector<Vector3>(param);
            }
            else if (param.ValueType == typeof(Vector4))
            {
                SetupVector<Vector4>(param);
            }
            else
            {
                // Only whole-number types without a range hide sliderX. An int with Range (0, 10)
                // keeps its slider, and an unranged float keeps it as a jog slider.
                var whole_number = !param.HasRange && (param.ValueType == typeof(byte) || param.ValueType == typeof(short) || param.ValueType == typeof(ushort) || param.ValueType == typeof(int) || param.ValueType == typeof(uint) || param.ValueType == typeof(long) || param.ValueType == typeof(ulong));

                SetRange(param.HasRange);
                fieldX.gameObject.SetActive(false);
                fieldY.gameObject.SetActive(false);
                fieldZ.gameObject.SetActive(false);
                fieldW.gameObject.SetActive(false);
                // Also deactivates fieldX's parent object, so scalars are edited only through
                // fieldSingle and sliderX.
                fieldX.transform.parent.gameObject.SetActive(false);
                if (whole_number)
                    sliderX.gameObject.SetActive(false);
                sliderY.gameObject.SetActive(false);
                sliderZ.gameObject.SetActive(false);
                sliderW.gameObject.SetActive(false);

                SetupFloatInt(param);
            }
        }


        private void SetRange(bool hasRange)
        {
            foreach (var img in rangeImage)
            {
                var color = img.color;
                // Range images are shown or hidden through alpha (1 or 0) rather than by
                // deactivating them.
                color.a = hasRange ? 1 : 0;
                img.color = color;
            }
        }
        private void SetupFloatInt(IParameterizable param)
        {
            if (param.HasRange)
            {
                if (sliderX != null)
                {
                    sliderX.minValue = param.Range.x;
                    sliderX.maxValue = param.Range.y;

                    // The slider writes its float straight into Value, with the minimum and
                    // maximum taken from Range.x and Range.y.
                    sliderX.onValueChanged.AddListener(v => param.Value = v);

                    // The (int) unboxing needs Value to hold exactly an int. Other ranged types go
                    // through Convert.ToSingle, which accepts any numeric type.
                    if (param.ValueType == typeof(int))
                    {
                        sliderX.wholeNumbers = true;
                        layout_actions.Add(() =>
                        {
                            sliderX.value = (int)param.Value;
                        });
                    }
                    else
                    {
                        layout_actions.Add(() =>
                        {
                            sliderX.value = Convert.ToSingle(param.Value);
                        });
                    }
                }
            }
            else
            {
                if (param.ValueType == typeof(float))
                {
                    // Takes the first EventTrigger found among the children to supply pointer
                    // events for the jog slider.
                    var trigger = this.GetComponentInChildren<EventTrigger>();
                    if (sliderX != null && trigger != null)
                    {
                        AddAutoSlider(sliderX, trigger, delta =>
                        {
                            // The unboxing cast requires Value to hold a float; the jog delta is
                            // added to it.
                            param.Value = (float)param.Value + delta;
                        });
                    }
                }
            }

            if (fieldSingle != null)
            {
                // Passes the raw text to Value, leaving parsing to the parameter.
                fieldSingle.onEndEdit.AddListener(v => param.Value = v);
                layout_actions.Add(() =>
                {
                    // Re-renders the value every frame unless the user is typing in the field.
                    TrySetInputField(fieldSingle, param.Value.ToString());
                });
            }
        }

        private void SetupVector<T>(IParameterizable param)
        {
            fieldSingle.gameObject.SetActive(false);

            var fieldInfos = GetFields<T>();

            var fields = new TMP_InputField[4] { fieldX, fieldY, fieldZ, fieldW };
            var sliders = new Slider[4] { sliderX, sliderY, sliderZ, sliderW };

            // includeInactive is true so triggers under hidden objects are still found. Trigger i
            // is paired with slider i by hierarchy order.
            var triggers = this.GetComponentsInChildren<EventTrigger>(true);
            for (int i = 0; i < sliders.Length; i++)
            {
                // A component is skipped entirely if its field, slider or trigger is missing.
                if (fields[i] == null || sliders[i] == null || triggers[i] == null)
                    continue;
                if (i < fieldInfos.Count)
                {
                    // Copies the loop index so each closure captures its own component index.
                    int idx = i;
                    var field = fields[idx];
                    field.gameObject.SetActive(true);
                    sliders[idx].gameObject.SetActive(true);
                    field.onEndEdit.AddListener((v) =>
                    {
                        // Unparsable text is ignored, and the refresh action restores the field
                        // text once focus leaves.
                        if (float.TryParse(v, out float num))
                        {
                            SetValue<T>(param, idx)(num);
                        }
                    });
                    if (param.HasRange)
                    {
                        sliders[idx].minValue = param.Range.x;
                        sliders[idx].maxValue = param.Range.y;

                        sliders[idx].onValueChanged.AddListener(v =>
                        {
                            SetValue<T>(param, idx)(v);
                        });
                        layout_actions.Add(() =>
                        {
                            // The cast to float matches the float component fields of Vector2,
                            // Vector3 and Vector4.
                            sliders[idx].value = (float)fieldInfos[idx].GetValue(param.Value);
                        });
                    }
                    else
                        AddAutoSlider(sliders[idx], triggers[idx], PlusValue<T>(param, idx));

                    layout_actions.Add(() =>
                    {
                        var val = fieldInfos[idx].GetValue(param.Value);
                        TrySetInputField(field, val.ToString());
                    });
                }
                else
                {
                    fields[i].gameObject.SetActive(false);
                    sliders[i].gameObject.SetActive(false);
                }
            }
        }

        private List<FieldInfo> GetFields<T>()
        {
            // Returns only public fields. Once constants are dropped, Vector3 yields x, y and z,
            // so the list count is the number of visible components.
            var fields = typeof(T).GetFields();
            var fieldInfoList = new List<FieldInfo>();
            foreach (var field in fields)
            {
                // 略過常數
                if (field.IsLiteral)
                {
                    continue;
                }
                fieldInfoList.Add(field);
            }
            return fieldInfoList;
        }

        private Action<float> SetValue<T>(IParameterizable param, int idx)
            => value =>
            {
                // The (T) cast unboxes, and assigning to object boxes a fresh copy. SetValue then
                // edits that copy, and the Value setter writes it back.
                object val = (T)param.Value;
                // reflection
                var fields = GetFields<T>();
                // Guards against component indexes beyond the type's field count.
                if (idx >= 0 && idx < fields.Count)
                {
                    fields[idx].SetValue(val, value);
                    param.Value = val;
                }
            };

        private Action<float> PlusValue<T>(IParameterizable param, int idx)
        => delta =>
        {
            object val = (T)param.Value;
            // reflection
            var fields = GetFields<T>();
            if (idx >= 0 && idx < fields.Count)
            {
                // Example: with x = 1.0 and delta = 0.05, 1.05 is written back to x.
                var current_val = (float)fields[idx].GetValue(val);
                current_val += delta;
                fields[idx].SetValue(val, current_val);
                param.Value = val;
            }
        };


        private void TrySetInputField(TMP_InputField input_field, string value)
        {
            // Skipping focused fields keeps per-frame refreshes from overwriting what the user is
            // typing.
            if (!input_field.isFocused) input_field.text = value;
        }

        private void AddAutoSlider(Slider slider, EventTrigger trigger,
        Action<float> action, float a = 0.3f)
        {
            // These locals are captured by the closures below, so each slider gets its own press
            // state.
            float timeStamp = Time.time;
            bool active = false;

            List<EventTrigger.Entry> events = new();

            var event_pointer_down = new EventTrigger.Entry();
            event_pointer_down.eventID = EventTriggerType.PointerDown;
            event_pointer_down.callback.AddListener((v) =>
            {
                timeStamp = Time.time;
                active = true;
            });

            var event_pointer_up = new EventTrigger.Entry();
            event_pointer_up.eventID = EventTriggerType.PointerUp;
            event_pointer_up.callback.AddListener((v) =>
            {
                // Releasing recenters the slider so that no further delta is applied.
                slider.value = 0f;
                active = false;
            });

            events.Add(event_pointer_down);
            events.Add(event_pointer_up);
            // Replaces any entries already on this EventTrigger rather than appending to them.
            trigger.triggers = events;

            // With the default a = 0.3, the slider spans -0.3 to 0.3.
            slider.minValue = -1f * a;
            slider.maxValue = a;

            layout_actions.Add(() =>
            {
                // The delta grows with hold time. A slider held at 0.3 for 2 s adds 0.6 each
                // frame, which is about 36 per second at 60 fps.
                if (active)
                    action.Invoke(slider.value * (Time.time - timeStamp));
            });
        }
    }
}
