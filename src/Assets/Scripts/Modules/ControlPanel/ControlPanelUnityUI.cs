/*
 * Builds a runtime control panel under `root` from prefabs: buttons, info rows and typed parameter
 * rows, either directly under `root` or inside collapsible group headers that are created on first
 * use and keyed by group name. Each value row sends UI edits into its parameter and registers a
 * refresh closure in `layout_actions`, and Update runs these every frame in play mode so the
 * widgets follow the parameter values. The panel is shown or hidden by toggling the second child
 * of this transform, and the cursor state is saved and restored around it. Update also pushes
 * `fontAsset` onto every TextMeshProUGUI child whenever the asset changes, in edit mode as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI.Extensions.ColorPicker;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using System.IO;
using UnityEngine.Events;

namespace BellaVio.ControlPanel
{
    /// <summary>
    /// ExecuteAlways makes Start and Update run in the editor too, which is why both check
    /// Application.isPlaying before touching the cursor, input or refresh closures.
    /// </summary>
    [ExecuteAlways]
    public class ControlPanelUnityUI : MonoBehaviour
    {
        public TMP_FontAsset fontAsset;

        public RectTransform root;

        [Header("Prefab")]
        [SerializeField, ReadOnly]
        private GameObject actionPrefab;
        [SerializeField, ReadOnly]
        private GameObject infoPrefab;
        [SerializeField, ReadOnly]
        private GameObject spacingPrefab;

        [SerializeField, ReadOnly]
        private GameObject stringLayout;
        [SerializeField, ReadOnly]
        private GameObject boolLayout;
        [SerializeField, ReadOnly]
        private GameObject colorLayout;
        [SerializeField, ReadOnly]
        private GameObject enumLayout;
        [SerializeField, ReadOnly]
        private GameObject labelLayout;
        [SerializeField, ReadOnly]
        private GameObject numberLayout;

        /// <summary>
        /// Last font applied by Update; a mismatch with fontAsset triggers a rescan and
        /// reassignment.
        /// </summary>
        private TMP_FontAsset preFontAsset = null;

        /// <summary>
        /// Read only in Start in play mode; any value other than Invisible shows the panel.
        /// </summary>
        public State initialState = State.Invisible;
        public bool useF1AsHotKey = false;
        
        public bool unfold = false;
        public bool ignoreComboHit = false;

        /// <summary>
        /// Cached by the first Update and rescanned only when fontAsset changes, so rows
        /// instantiated after the scan keep their prefab font until then.
        /// </summary>
        private TextMeshProUGUI[] tmpUIs = null;

        /// <summary>
        /// Cursor visibility saved when the panel is shown and restored when it is hidden.
        /// </summary>
        private bool wasCursorVisible = false;

        #region CombosHitCount
        /// <summary>
        /// Number of consecutive CheckCombosHit calls whose gaps were each shorter than
        /// hitDurationThreshold seconds.
        /// </summary>
        private int count = 0;
        /// <summary>
        /// Time.time of the previous CheckCombosHit call.
        /// </summary>
        private float stamp;
        private float hitDurationThreshold = 0.2f;
        private const int HIT_COUNT_THRESHOLD = 5; 
        #endregion

        /// <summary>
        /// Group name to header RectTransform; keeps one header per name, shared by parameters,
        /// actions and info rows.
        /// </summary>
        private Dictionary<string, RectTransform> parameter_group_map = new Dictionary<string, RectTransform>();
        /// <summary>
        /// Refresh closures added by info, string, bool, color and drop-down rows; Update runs all
        /// of them each frame while root is active.
        /// </summary>
        private List<Action> layout_actions = new List<Action> { };

        void Start()
        {
            if (Application.isPlaying)
            {
                wasCursorVisible = Cursor.visible;
                // Only initialState Invisible hides; SetVisibile(true) saves the cursor state
                // again before forcing it visible.
                SetVisibile(initialState == State.Invisible ? false : true);
            }
            else
            {
            }
        }

        void Update()
        {
            if (Application.isPlaying)
            {
                // Widgets are refreshed only while root's own active flag is set, so info
                // functions and value getters are not polled otherwise.
                if (root.gameObject.activeSelf) layout_actions.ForEach(action => action());
                if (useF1AsHotKey && Input.GetKeyDown(KeyCode.F1))
                {
                    ToggleVisibile();
                }
            }

            // A null cache also covers the first Update, including in edit mode.
            if (tmpUIs == null || preFontAsset != fontAsset)
            {
                preFontAsset = fontAsset;
                tmpUIs = GetComponentsInChildren<TextMeshProUGUI>(true);
                foreach (TextMeshProUGUI tr in tmpUIs)
                {
                    tr.font = fontAsset;
                }
            }
        }

        /// <summary>
        /// Clears the map and closures first so no refresh closure runs against rows being
        /// destroyed; Destroy removes the children at the end of the frame.
        /// </summary>
        public void Reset()
        {
            layout_actions = new List<Action>();
            parameter_group_map = new Dictionary<string, RectTransform>();

            foreach (Transform child in root)
                Destroy(child.gameObject);
        }

        [ContextMenu("Toggle Visibile")]
        public void ToggleVisibile()
        {
            // Child index 1 is treated as the panel body, so this component needs at least two
            // children.
            bool visible = transform.GetChild(1).gameObject.activeSelf;
            SetVisibile(!visible);
        }

        /// <summary>
        /// When showing, the current cursor state is saved before forcing the cursor visible;
        /// hiding restores that saved state.
        /// </summary>
        public void SetVisibile(bool visible)
        {
            var go = transform.GetChild(1).gameObject;
            go.SetActive(visible);
            if (!visible)
                Cursor.visible = wasCursorVisible;
            else
            {
                wasCursorVisible = Cursor.visible;
                Cursor.visible = true;
            }
        }

        public bool IsVisible()
        {
            var go = transform.GetChild(1).gameObject;
            return go.activeSelf;
        }

        /// <summary>
        /// Meant to be called once per hit; only ever shows the panel, never hides it.
        /// </summary>
        public void CheckCombosHit()
        {
            if (ignoreComboHit)
                return;

            if (Time.time - stamp < hitDurationThreshold)
            {
                count++;
                // With HIT_COUNT_THRESHOLD 5 this fires at count 4: a first hit after a pause
                // resets count to 0, and the next four hits each under 0.2 s apart raise it to 4,
                // so five quick hits open the panel.
                if (count >= HIT_COUNT_THRESHOLD - 1)
                {
                    SetVisibile(true);
                    count = 0;
                }
            }
            else
            {
                // Any gap of 0.2 s or more starts the sequence over.
                count = 0;
            }
            stamp = Time.time;
        }
        //NOTE: add parameter in the specific group
        public bool AddParameter(RuntimeParameter parameter)
        {
            RectTransform rt; //group of parameter
            // Strips the separator and the name from the end of the unique path, e.g.
            // "Scene.Light.intensity" with Name "intensity" gives "Scene.Light"; UniquePath must
            // be at least one character longer than Name or Remove throws.
            var dir = parameter.UniquePath.Remove(parameter.UniquePath.Length - parameter.Name.Length - 1);
            // Group precedence: the parameter's own display group, then the group of an
            // AutoUIAttribute on its member, then the path prefix computed above.
            if (parameter.DisplayPath.HasGroup)
            {
                dir = parameter.DisplayPath.Group; //NOTE: group backup to display path
            }
            else
            {
                var attrs = new List<object>(parameter.member.GetCustomAttributes(true));
                var uiAttr = attrs.Find(a => a is AutoUIAttribute) as AutoUIAttribute; //NOTE: check if attribute exist then use the path inside attribute
                var newName = GetBetterLabelName(dir);
                if (uiAttr != null && uiAttr.DisplayPath.HasGroup)
                {
                    dir = uiAttr.DisplayPath.Group;  //NOTE: path of attribute
                }
            }

            // The header is built on first use with the unfold setting and the group name as
            // title; later parameters of the same group reuse it.
            if (!parameter_group_map.TryGetValue(dir, out rt))
            {
                rt = Instantiate(labelLayout, root).GetComponent<RectTransform>();
                rt.GetComponentInChildren<Toggle>().isOn = unfold; //NOTE: setting if group unfolded
                var title = rt.GetComponentInChildren<TextMeshProUGUI>();
                title.text = dir; //NOTE: change the title text to group name
                parameter_group_map.Add(dir, rt);
            }

            bool success = false;
            if (parameter != null)
            {
                // A null row means the type is unsupported or creation threw, and the result is
                // false; the group header is kept either way.
                RectTransform val_rt = mf_CreateRt(parameter);
                success = val_rt != null;
                // The labelLayout prefab must have a direct child named "Item Content" to hold
                // grouped rows.
                if (success) mf_SetupParameter(parameter, val_rt, rt.Find("Item Content") as RectTransform);
            }
            return success;
        }

        /// <summary>
        /// Uses the same map as AddParameter, so a groupKey equal to a parameter group places the
        /// button under that existing header.
        /// </summary>
        public void AddActionWithGroup(string groupKey, string name, Action action)
        {
            RectTransform rt;
            if (!parameter_group_map.TryGetValue(groupKey, out rt))
            {
                rt = Instantiate(labelLayout, root).GetComponent<RectTransform>();
                rt.GetComponentInChildren<Toggle>().isOn = unfold;
                var title = rt.GetComponentInChildren<TextMeshProUGUI>();
                title.text = groupKey;
                parameter_group_map.Add(groupKey, rt);
            }
            AddAction(name, action, rt.Find("Item Content") as RectTransform);
        }

        public void AddAction(string name, Action action)
        {
            AddAction(name, action, root);
        }

        #region layout

        /// <summary>
        /// The delegate is called through a wrapper lambda, so it is looked up only when the button
        /// is clicked.
        /// </summary>
        public void AddAction(string name, Action action, RectTransform actionRoot)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = "<No Action Name>";
            }

            var go = Instantiate(actionPrefab, actionRoot);

            go.name = name;
            Button btn = go.GetComponent<Button>();
            btn.onClick.AddListener(() => action());

            var buttonText = btn.GetComponentInChildren<TextMeshProUGUI>();
            buttonText.text = name;
        }

        public void AddInfo(string name, Func<string> infoFunc)
        {
            AddInfo(name, infoFunc, root);
        }

        /// <summary>
        /// The text is rebuilt every refreshed frame as a bold name line followed by infoFunc's
        /// result, so infoFunc is called once per frame while root is active.
        /// </summary>
        public void AddInfo(string name, Func<string> infoFunc, RectTransform infoRoot)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = "<No Action Name>";
            }

            var go = Instantiate(infoPrefab, infoRoot);

            go.name = name;
            var text = go.GetComponentInChildren<TextMeshProUGUI>();
            layout_actions.Add(() => text.text = $"<b>{name}</b>\n{infoFunc()}");
        }

        public void AddInfoWithGroup(string groupKey, string name, Func<string> infoFunc)
        {
            RectTransform rt;
            if (!parameter_group_map.TryGetValue(groupKey, out rt))
            {
                rt = Instantiate(labelLayout, root).GetComponent<RectTransform>();
                rt.GetComponentInChildren<Toggle>().isOn = unfold;
                var title = rt.GetComponentInChildren<TextMeshProUGUI>();
                title.text = groupKey;
                parameter_group_map.Add(groupKey, rt);
            }
            AddInfo(name, infoFunc, rt.Find("Item Content") as RectTransform);
        }

        /// <summary>
        /// Spacers are always placed directly under root, never inside a group.
        /// </summary>
        public void AddSpace()
        {
            Instantiate(spacingPrefab, root);
        }

        #endregion

        #region layout related functions

        /// <summary>
        /// Picks a row builder from the parameter's value type and returns null for unhandled types
        /// or on any exception.
        /// </summary>
        private RectTransform mf_CreateRt(IParameterizable param)
        {
            RectTransform rt = null;
            Type type = param.ValueType;
            List<Type> number_types = new List<Type>();
            number_types.AddRange(RuntimeParameter.simpleTypes);
            number_types.AddRange(RuntimeParameter.jsonTypes);

            // Every other simple or JSON type is treated as numeric and goes to the number
            // control, which is why the number test comes first.
            number_types.Remove(typeof(string));
            number_types.Remove(typeof(bool));
            number_types.Remove(typeof(Color));

            try
            {
                if (number_types.Contains(type))
                {
                    rt = createNumberLayout(param);
                }
                else if (type.Equals(typeof(string)))
                {
                    rt = createStringLayout(param);
                }
                else if (type.Equals(typeof(bool)))
                {
                    rt = createBoolLayout(param);
                }
                else if (type.Equals(typeof(Color)))
                {
                    rt = createColorLayout(param);
                }
                else if (type.BaseType.Equals(typeof(Enum)))
                {
                    rt = createEnumLayout(param);
                }
                else if (type == typeof(DropDownList))
                {
                    // The closures capture this DropDownList instance, and the option list is
                    // re-enumerated on each rebuild, so drop-down positions match the enumeration
                    // order.
                    DropDownList dropdown = param.Value as DropDownList;
                    Func<List<(int, string)>> listGetter = () =>
                    {
                        List<(int, string)> list = new List<(int, string)>();
                        foreach (var opt in dropdown.GetEnumerable())  //NOTE: convert enumerator to list
                        {
                            int idx = list.Count;
                            list.Add((idx, opt));
                        }
                        return list;
                    };
                    Action<int> setter = (int v) =>
                    {
                        dropdown.index = v;
                    };
                    Func<int> getter = () =>
                    {
                        return dropdown.index;
                    };
                    rt = createDropDownLayout(setter, getter, listGetter, dropdown.modifiedEvent);
                }
                else
                {
                }
            }
            catch (Exception exc)
            {
                // Only the message is logged; AddParameter then reports false.
                Debug.LogError(exc.Message);
                return null;
            }

            return rt;
        }

        /// <summary>
        /// Names the GameObject after para.Name and sets the "Title" child's text to a display
        /// name: DisplayPath's name when it differs from para.Name, otherwise the AutoUIAttribute's
        /// name when that attribute has a group.
        /// </summary>
        private void mf_SetupParameter(RuntimeParameter para, RectTransform rt, RectTransform layoutParent)
        {
            var name = para.Name;
            rt.gameObject.name = name;

            if (name != para.DisplayPath.Name)
            {
                name = para.DisplayPath.Name;
            }
            else
            {
                var atts = new List<object>(para.member.GetCustomAttributes(true));
                var uiAttr = atts.Find(a => a is AutoUIAttribute) as AutoUIAttribute;
                if (uiAttr != null && uiAttr.DisplayPath.HasGroup)
                    name = uiAttr.DisplayPath.Name;
            }
            var title = rt.Find("Title");
            if (title != null)
            {
                var titleText = title.GetComponent<TMP_Text>();
                if (titleText != null)
                    titleText.text = name;
            }

            // Rows are first instantiated under root by the create methods and moved into the
            // group content here.
            rt.SetParent(layoutParent);
        }

        private RectTransform createNumberLayout(IParameterizable param)
        {
            // NumberParameterControl binds itself in Setup, so no refresh closure is added here.
            RectTransform rt = Instantiate(numberLayout, root).GetComponent<RectTransform>();
            var control = rt.gameObject.GetComponent<NumberParameterControl>();
            control.Setup(param);
            return rt;
        }

        private RectTransform createStringLayout(IParameterizable param)
        {
            RectTransform rt = Instantiate(stringLayout, root).GetComponent<RectTransform>();
            TMP_InputField input_field = rt.GetComponentInChildren<TMP_InputField>();
            if (input_field != null)  //NOTE: check if every parameter instance has this component
            {
                // The value is committed only when editing ends, not per keystroke.
                input_field.onEndEdit.AddListener((string v) => { param.Value = v; });
                // TrySetInputField skips a focused field so per-frame refresh does not overwrite
                // text being typed.
                layout_actions.Add(() => { TrySetInputField(input_field, param.Value.ToString()); });
            }
            return rt;
        }

        private RectTransform createBoolLayout(IParameterizable param)
        {
            RectTransform rt = Instantiate(boolLayout, root).GetComponent<RectTransform>();
            Toggle toggle = rt.GetComponentInChildren<Toggle>();
            if (toggle != null)  //NOTE: check if every parameter instance has this component
            {
                // When the refresh below changes isOn, the Toggle fires onValueChanged and this
                // listener writes the same value back.
                toggle.onValueChanged.AddListener((bool v) => { param.Value = v; });
                layout_actions.Add(() =>
                {
                    if (param.Value != null)
                    {
                        toggle.isOn = (bool)param.Value;
                    }
                    else
                    {
                        Debug.Log("param.Value == null");
                    }
                });
            }
            return rt;
        }

        private RectTransform createColorLayout(IParameterizable param)
        {
            RectTransform rt = Instantiate(colorLayout, root).GetComponent<RectTransform>();
            ColorPickerControl control = rt.GetComponentInChildren<ColorPickerControl>();
            control.onValueChanged.AddListener((Color color) => { param.Value = color; });
            // Requires param.Value to hold a Color on every refreshed frame.
            layout_actions.Add(() => { control.CurrentColor = (Color)param.Value; });
            return rt;
        }

        //NOTE: enums are shown as a drop-down list
        private RectTransform createEnumLayout(IParameterizable param)
        {
            // Drop-down indices are positions, so two maps translate between enum integer values
            // and positions, e.g. enum {A=0, B=5, C=10} gives value_idx {0:0, 5:1, 10:2} and
            // idx_value {0:0, 1:5, 2:10}; picking entry 1 stores 5.
            List<(int, string)> list = new List<(int, string)>();
            Dictionary<int, int> value_idx_dic = new Dictionary<int, int>();
            Dictionary<int, int> idx_value_dic = new Dictionary<int, int>();

            foreach (Enum enumEle in Enum.GetValues(param.ValueType))
            {
                int enum_value = Convert.ToInt32(enumEle);
                int idx = list.Count;
                list.Add((enum_value, enumEle.ToString()));
                value_idx_dic.Add(enum_value, idx);
                idx_value_dic.Add(idx, enum_value);
            }

            Action<int> setter = (int idx) =>
            {
                if (idx_value_dic.ContainsKey(idx))
                {
                    // Assigns the integer value, not an enum-typed value.
                    param.Value = idx_value_dic[idx];
                }
                else
                {
                    Debug.LogWarning("Failed to set value!");
                }
            };

            Func<int> getter = () =>
            {
                int val = (int)param.Value;
                // Values not listed in the enum log a warning.
                if (value_idx_dic.ContainsKey(val))
                {
                    return value_idx_dic[val];
                }
                else
                {
                    Debug.LogWarning("Failed to get value!");
                    return value_idx_dic.Keys.GetEnumerator().Current;
                }
            };

            var rt = createDropDownLayout(setter, getter, () => list);
            return rt;
        }

        /// <summary>
        /// Builds a drop-down whose options come from listGetter; access runs once now and again on
        /// every modifiedEvent, and each run adds one more onValueChanged listener and one more
        /// refresh closure to those already registered.
        /// </summary>
        private RectTransform createDropDownLayout(Action<int> setter, Func<int> getter,
            Func<List<(int, string)>> listGetter,UnityEvent modifiedEvent=null)
        {
            RectTransform rt = Instantiate(enumLayout, root).GetComponent<RectTransform>();

            UnityAction access = () =>
            {
                //NOTE: set up
                List<TMP_Dropdown.OptionData> drop_options = new List<TMP_Dropdown.OptionData>();
                List<(int, string)> pair_list = listGetter();
                foreach (var opt in pair_list)  //NOTE: convert list to drop-down options
                {
                    TMP_Dropdown.OptionData drop_option = new TMP_Dropdown.OptionData();
                    // Only the text is used; the first tuple item plays no part in the options,
                    // and selection is by position.
                    drop_option.text = opt.Item2;
                    drop_options.Add(drop_option);
                }

                //NOTE: add listener
                var drop_down = rt.GetComponentInChildren<TMP_Dropdown>();
                if (drop_down != null)
                {
                    // Clearing before assigning keeps old entries from a previous rebuild from
                    // mixing with the new ones.
                    drop_down.ClearOptions();  //NOTE: avoid disorder
                    drop_down.options = drop_options;
                    drop_down.onValueChanged.AddListener(v => setter(v)); //NOTE: how down list setup the value
                    // Pushes the current value each frame; the dropdown raises onValueChanged only
                    // when the index actually changes.
                    layout_actions.Add(() => drop_down.value = getter());
                }
            
            };

            access();
            modifiedEvent?.AddListener(access);

            return rt;
        }

        #endregion

        #region utility functions

        private void TrySetInputField(TMP_InputField input_field, string value)
        {
            if (input_field.isFocused)
                return;
            input_field.text = value;
        }

        /// <summary>
        /// Keeps the first and last dot-separated segments and replaces the middle with one dot per
        /// separator, e.g. "A.B.C.D" becomes "A...D"; a path with no dot is returned unchanged.
        /// </summary>
        private string GetBetterLabelName(string groupKey)
        {
            //NOTE: squeeze the path name
            var tokens = groupKey.Split('.');
            if (tokens.Length == 1) return tokens[0];
            return tokens[0] + new string('.', tokens.Length - 1) + tokens[tokens.Length - 1];
        }

        #endregion

        public enum State
        {
            Visible,
            Invisible
        }
    }

    /// <summary>
    /// Serialized "Group/Name" string; without a slash the group is empty and the whole string is
    /// the name.
    /// </summary>
    [Serializable]
    public class DisplayPath
    {
        [SerializeField]
        private string displayPath = "";

        /// <summary>
        /// A path such as "/X" has an empty group, so HasGroup is false and Name is "X".
        /// </summary>
        public bool HasGroup { get => !string.IsNullOrEmpty(Group); }
        public string Path { get => displayPath; }
        public string Group { get => Tokens().Item1; }
        public string Name { get => Tokens().Item2; }

        public DisplayPath() { }

        public DisplayPath(string path)
        {
            // Only the ends are trimmed; spaces around the slash stay in Group and Name, and a
            // null path throws.
            displayPath = path.Trim();
        }

        /// <summary>
        /// Splits again on every access; only the first two segments count, so "A/B/C" gives group
        /// "A" and name "B".
        /// </summary>
        private (string, string) Tokens()
        {
            if (displayPath.Contains("/"))
            {
                var tokens = displayPath.Split('/');
                return (tokens[0], tokens[1]);
            }
            else
            {
                return ("", displayPath);
            }
        }
    }
}
