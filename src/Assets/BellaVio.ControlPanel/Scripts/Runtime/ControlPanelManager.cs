/*
 * Builds a runtime control panel from configured bindings and saves their values as JSON in the
 * directory just above the data folder. Start turns configured controls, auto-collected scene
 * controls, read-only infos and actions into UI entries through ControlPanelUnityUI. It registers
 * every writable parameter with one shared ControlPanelSerializer. SaveSettings and LoadSettings
 * then move that serializer's state to and from the file at PresetPath. A control must be
 * registered before LoadSettings runs for its saved value to be applied, which is why Start calls
 * LoadSettings last.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;

using BellaVio.Extension;

namespace BellaVio.ControlPanel
{
    public class ControlPanelManager : MonoBehaviour
    {
        #region Variables
        /// <summary>
        /// Only a file name; PresetPath joins it to the directory one level above
        /// Application.dataPath, so the file sits next to the data folder rather than inside it.
        /// </summary>
        public string fileName = "ControlPanelSettings.json";
        private string PresetPath
        {
            get
            {
                DirectoryInfo workingDir = Directory.GetParent(Application.dataPath);
                return Path.Combine(workingDir.FullName, fileName);
            }
        }

        [Header("Events")]
        public UnityEvent onBeforeLoad = new UnityEvent();
        public UnityEvent onAfterSave = new UnityEvent();
        /// <summary>
        /// Shared by Start, SaveSettings and LoadSettings; it holds every parameter that takes part
        /// in saving and loading.
        /// </summary>
        ControlPanelSerializer serializer = new ControlPanelSerializer();

        public MemberBindingInfoCanReadList infos;
        [Serializable] public class ActionList : ReorderableList<ActionInfo> { }
        [Serializable] public class ActionInfo
        {
            public string name;
            public UnityEvent Event;
        }
        public ActionList actions;

        [FormerlySerializedAs("memberBinder")]
        public MemberBindingInfoCanWriteList controls;//input control
        [Header("")]
        public ControlPanelUnityUI controlPanelUnityUI;

        /// <summary>
        /// Rebuilt from the active scene on each Start, and serialized so the collected bindings
        /// can be inspected.
        /// </summary>
        [SerializeField, Header("Debug")] private MemberBindingInfoList collectedAutoUI;
        #endregion

        #region UnityEvent
        void Start()
        {
            // Nothing is built or loaded outside play mode.
            if (!Application.isPlaying) return;

            // Gathers the writable parameters that decide whether Load/Save buttons appear, and
            // that become the parameter rows near the end of Start.
            List<RuntimeParameter> _controls = new List<RuntimeParameter>();

            // Load from Settings
            controls.List.ForEach((control) =>
            {
                // A binding that cannot be resolved yields null from Create and is skipped without
                // a UI entry.
                RuntimeParameter p = RuntimeParameter.Create(control);
                if (p == null) return;
                serializer.AddControl(p);
                _controls.Add(p);
            });

            // Auto Collect
            collectedAutoUI = AutoUICollector.CollectAutoUI(SceneManager.GetActiveScene());
            collectedAutoUI.List.ForEach((control) =>
            {
                RuntimeParameter p = RuntimeParameter.Create(control);
                if (p == null) return;
                // An auto-collected binding that matches a configured control on both instance and
                // member is not added again, so configured entries win and no member is registered
                // twice.
                var ctrl = controls.List.Find((x) => x.instance == control.instance && x.member == control.member);
                if (ctrl == null)
                {
                    serializer.AddControl(p);
                    _controls.Add(p);
                }
            });

            //Info with group
            var infosGroup = infos.List.FindAll((info) => (new DisplayPath(info.displayPath).HasGroup));
            //Info without group
            var infosNotGroup = infos.List.FindAll((info) => !(new DisplayPath(info.displayPath).HasGroup));
            // Ungrouped infos come first in the panel; each gets a delegate that reads p.Value at
            // call time, so every call reflects the current value.
            infosNotGroup.ForEach((info) =>
            {
                RuntimeParameter p = RuntimeParameter.Create(info);
                if (p == null) return;
                controlPanelUnityUI.AddInfo(new DisplayPath(info.displayPath).Name, () => p.Value.ToString());
            });
            //space
            if (infosNotGroup.Count > 0) controlPanelUnityUI.AddSpace();

            //ui action with group
            var actionsGroup = actions.List.FindAll((action) => (new DisplayPath(action.name).HasGroup));
            //ui action without group
            var actionsNotGroup = actions.List.FindAll((action) => !(new DisplayPath(action.name).HasGroup));
            actionsNotGroup.ForEach((action) =>
            {
                controlPanelUnityUI.AddAction(action.name, () => action.Event.Invoke());
            });
            //space
            if (actions.List.Count > 0) controlPanelUnityUI.AddSpace();

            //Save Load
            if (_controls.Count > 0)
            {
                // The Load and Save buttons appear only when at least one writable parameter was
                // registered.
                controlPanelUnityUI.AddAction("Load", LoadSettings);
                controlPanelUnityUI.AddAction("Save", SaveSettings);
            }

            //info with group
            infosGroup.ForEach((info) =>
            {
                RuntimeParameter p = RuntimeParameter.Create(info);
                if (p == null) return;

                DisplayPath dPath = new DisplayPath(info.displayPath);
                // DisplayPath splits the path into Group and Name; grouped infos and actions are
                // placed after the ungrouped entries and the Load/Save buttons.
                controlPanelUnityUI.AddInfoWithGroup(dPath.Group, dPath.Name, () => p.Value.ToString());
            });
            //action with group
            actionsGroup.ForEach((action) =>
            {
                DisplayPath dPath = new DisplayPath(action.name);
                controlPanelUnityUI.AddActionWithGroup(dPath.Group, dPath.Name, () => action.Event.Invoke());
            });

            //get runtime value from well init parameters
            _controls.ForEach((p) => { controlPanelUnityUI.AddParameter(p); });
            //space
            if (_controls.Count > 0) controlPanelUnityUI.AddSpace();

            //LoadSettings
            LoadSettings();

        }
        #endregion

        #region Api
        public void SetSetting(ControlPanelSerializer.Setting setting)
        {
            // Passes the setting straight to the shared serializer.
            serializer.SetSetting(setting);
        }

        public ControlPanelSerializer.Setting GetSetting(ControlPanelSerializer.Setting setting)
        {
            return serializer.GetSetting();
        }

        public void SaveSettings()
        {
            Debug.Log("Save settings.");
            // Serialization runs before the write, and onAfterSave fires only after
            // File.WriteAllText returns, so listeners see the file already written; an exception
            // from the write stops before the event.
            string s = serializer.Serialize();
            File.WriteAllText(PresetPath, s);

            onAfterSave.Invoke();
        }

        public void LoadSettings()
        {
            // onBeforeLoad fires before the file check, so listeners run even when no file exists.
            onBeforeLoad.Invoke();

            // A missing file only logs a warning, and the registered parameters keep their current
            // values.
            if (!File.Exists(PresetPath))
            {
                Debug.LogWarning("Could not load Control Panel from " + PresetPath + ".");
            }
            else
            {
                string s = File.ReadAllText(PresetPath);
                // Applies the file's contents to the parameters registered in Start.
                serializer.DeSerialize(s);
            }
        }


        #endregion
    }
}
