/*
 * Saves and restores the values of registered IParameterizable controls as JSON through Unity's
 * JsonUtility. Controls are added with AddControl. Serialize snapshots those flagged IsSerialized
 * into a Setting, and DeSerialize parses a Setting and pushes its stored values back into
 * registered controls, matching them by uniquePath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BellaVio;
using UnityEngine;

namespace BellaVio.ControlPanel
{
    public class ControlPanelSerializer
    {
        /// <summary>
        /// Root JSON object. GetSetting fills only controls, so actions and infos are written as
        /// empty lists.
        /// </summary>
        [Serializable]
        public class Setting
        {
            public List<SerializedParameter> controls = new();
            public List<SerializedAction> actions = new();
            public List<SerializedInfo> infos = new();
        }

        [Serializable]
        public class SerializedParameter
        {
            public string name;
            public string uniquePath;
            public string value;
            /// <summary>
            /// Holds Type.ToString of the value type, e.g. "System.Single" for a float.
            /// </summary>
            public string valueType;
            public Vector2 range;
        }

        [Serializable]
        public class SerializedAction
        {
            public string name;
            public string uniquePath;
        }

        [Serializable]
        public class SerializedInfo
        {
            public string name;
            public string uniquePath;
            public string value;
        }

        private List<IParameterizable> controls = new();

        public void AddControl(IParameterizable parameter)
        {
            // Null parameters are dropped; adding the same parameter twice keeps both entries.
            if (parameter == null) return;
            controls.Add(parameter);
        }

        public Setting GetSetting()
        {
            var controlInfos = controls
                                .Where(p => p.IsSerialized)
                                .Select(p => new SerializedParameter()
                                {
                                    name = p.Name,
                                    uniquePath = p.UniquePath,
                                    value = p.SerializedValue,
                                    valueType = p.ValueType.ToString(),
                                    range = p.Range
                                });
            var setting = new Setting()
            {
                controls = controlInfos.ToList()
            };
            return setting;
        }
        public void SetSetting(Setting newSetting)
        {
            foreach (var para in controls)
            {
                // Matching is by uniquePath only. If the setting holds duplicates, the first one
                // wins; controls with no match keep their current value.
                var filteredProp = newSetting.controls.Where(prop => prop.uniquePath == para.UniquePath).ToArray();
                if (filteredProp == null || filteredProp.Length == 0) continue;
                // Value receives the stored string rather than a parsed number, so conversion is
                // left to the parameter.
                para.Value = filteredProp[0].value;
            }
        }

        public string Serialize()
        {
            var setting = GetSetting();
            // The second argument turns on pretty-printed, indented JSON.
            var json = JsonUtility.ToJson(setting, true);
            return json;
        }

        public void DeSerialize(string json)
        {
            var setting = JsonUtility.FromJson<Setting>(json);
            SetSetting(setting);
        }
    }
}
