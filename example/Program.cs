// The Unity host's part: it builds the scene that a user makes and the panel's objects as Unity loads them
// from the scene and the prefabs, runs frames on the stand-in in stubs/ and prints the panel.
using System;
using System.Linq;
using System.Reflection;
using BellaVio.ControlPanel;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions.ColorPicker;

/// <summary>
/// Fields marked AutoUI, plus a plain field, a property and two methods that ExampleScene.Build
/// names by string in its bindings.
/// </summary>
public class Demo : MonoBehaviour
{
    public enum Quality { Low, Medium, High }

    /// <summary>
    /// Only speed also carries Range, whose min 0 and max 10 this RangeAttribute stores.
    /// </summary>
    [AutoUI, Range(0, 10)] public float speed = 2.5f;
    [AutoUI] public int count = 3;
    [AutoUI] public string title = "Demo";
    [AutoUI] public bool paused;
    [AutoUI] public Quality quality = Quality.Medium;
    [AutoUI] public Vector3 position = new Vector3(1, 2, 3);
    [AutoUI] public Color tint = new Color(1, 0, 0, 1);
    /// <summary>
    /// It has no initializer, yet Build calls AddRange on it right after AddComponent, so it must
    /// be non-null by then.
    /// </summary>
    [AutoUI] public DropDownList level;
    /// <summary>
    /// The only AutoUI here given a path argument, "Physics/Gravity".
    /// </summary>
    [AutoUI("Physics/Gravity")] public float gravity = 9.8f;
    /// <summary>
    /// Jump raises it, and two actions in Build call Jump.
    /// </summary>
    public int jumps;

    public float Volume { get; set; } = 0.5f;

    public string Summary() { return title + " x" + count; }
    public void Jump() { jumps++; }
}

public static class ExampleScene
{
    // The user's scene: a Demo component, and the panel with its inspector bindings to it
    public static (ControlPanelManager manager, Demo demo) Build(ControlPanelUnityUI.State initialState, string fileName = "ControlPanelSettings.json")
    {
        // Must come first: every new GameObject adds itself to the scene's object list, so without
        // this a second Build would keep the first one's objects, pending destroys, time and keys.
        Host.NewScene();
        var demo = new GameObject("Player").AddComponent<Demo>();
        // Gives the dropdown field its three options.
        demo.level.AddRange(new[] { "Easy", "Normal", "Hard" });

        var ui = BuildPanel();
        // Every setting, this one included, is written before the first Host.Frame, which is when
        // the manager's Start runs.
        ui.initialState = initialState;
        // The manager sits on the panel's own root object, so Main prints from its transform.
        var manager = ui.gameObject.AddComponent<ControlPanelManager>();
        manager.fileName = fileName;
        manager.controlPanelUnityUI = ui;
        // Each binding names a member of the instance by string; Volume is a property, count a
        // field, and range (0, 1) goes with Volume only.
        manager.controls.List.Add(new MemberBindingInfo { instance = demo, member = "Volume", displayPath = "Audio/Volume", range = new Vector2(0, 1) });
        manager.controls.List.Add(new MemberBindingInfo { instance = demo, member = "count", displayPath = "Count" });
        // A static member has no instance, only the assembly-qualified type name.
        manager.infos.List.Add(new MemberBindingInfo { type = "UnityEngine.Time, UnityEngine", member = "time", displayPath = "Time" });
        // A method rather than a field or property.
        manager.infos.List.Add(new MemberBindingInfo { instance = demo, member = "Summary", displayPath = "Stats/Summary" });
        // Both actions call the same method, one at top level and one under "Stats/".
        manager.actions.List.Add(Action("Jump", demo.Jump));
        manager.actions.List.Add(Action("Stats/Jump", demo.Jump));
        return (manager, demo);
    }

    /// <summary>
    /// Wraps a method in a new UnityEvent holding it as a runtime listener, which a copy of the
    /// event would not carry.
    /// </summary>
    static ControlPanelManager.ActionInfo Action(string name, UnityAction call)
    {
        var action = new ControlPanelManager.ActionInfo { name = name, Event = new UnityEvent() };
        action.Event.AddListener(call);
        return action;
    }

    // The panel's objects: a header, the body that SetVisibile shows and hides, and the prefabs
    public static ControlPanelUnityUI BuildPanel()
    {
        // A null parent makes it a scene root, and Host.Frame only reaches behaviours below roots.
        var panel = Child("Control Panel", null);
        var ui = panel.gameObject.AddComponent<ControlPanelUnityUI>();
        ui.fontAsset = ScriptableObject.CreateInstance<TMP_FontAsset>();
        Text("Header", panel, "Control Panel");
        // Two levels, Body and then Root below it, and root gets the inner one.
        ui.root = Child("Root", Child("Body", panel));

        var prefabs = Child("Prefabs", null);
        // Inactive, so Host.Frame runs no Start or Update on the prefabs and Host.Print skips
        // them.
        prefabs.gameObject.SetActive(false);
        // Assign returns the prefab, so the Button object can also take a child Text.
        Text("Text", Assign(ui, "actionPrefab", Child("Action", prefabs, typeof(Button))));
        Assign(ui, "infoPrefab", Child("Info", prefabs, typeof(TextMeshProUGUI)));
        Assign(ui, "spacingPrefab", Child("Space", prefabs));

        // The group layout: a Fold toggle, a Title and an Item Content child.
        var label = Assign(ui, "labelLayout", Child("Group", prefabs));
        Child("Fold", label, typeof(Toggle));
        Text("Title", label);
        Child("Item Content", label);

        // Each layout object is named after its input type, for example "TMP_InputField", with
        // Title and Input children.
        Assign(ui, "stringLayout", Layout(prefabs, typeof(TMP_InputField)));
        Assign(ui, "boolLayout", Layout(prefabs, typeof(Toggle)));
        Assign(ui, "colorLayout", Layout(prefabs, typeof(ColorPickerControl)));
        Assign(ui, "enumLayout", Layout(prefabs, typeof(TMP_Dropdown)));

        var number = Assign(ui, "numberLayout", Child("Number", prefabs, typeof(NumberParameterControl)));
        var control = number.GetComponent<NumberParameterControl>();
        Text("Title", number);
        control.fieldSingle = Child("Field", number, typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        var fields = Child("Fields", number);
        // "XYZW" gives four fields, "Field X" to "Field W", under "Fields"; the arrays keep that
        // order for the tuple assignments below.
        var inputs = "XYZW".Select(c => Child("Field " + c, fields, typeof(TMP_InputField)).GetComponent<TMP_InputField>()).ToArray();
        // The sliders hang directly under the number layout, each with its Slider, EventTrigger
        // and Image.
        var sliders = "XYZW".Select(c => Child("Slider " + c, number, typeof(Slider), typeof(EventTrigger), typeof(Image)).GetComponent<Slider>()).ToArray();
        (control.fieldX, control.fieldY, control.fieldZ, control.fieldW) = (inputs[0], inputs[1], inputs[2], inputs[3]);
        (control.sliderX, control.sliderY, control.sliderZ, control.sliderW) = (sliders[0], sliders[1], sliders[2], sliders[3]);
        // One Image per slider, in X, Y, Z, W order.
        control.rangeImage = sliders.Select(s => s.GetComponent<Image>()).ToArray();
        return ui;
    }

    static RectTransform Layout(Transform parent, Type input)
    {
        var layout = Child(input.Name, parent);
        Text("Title", layout);
        Child("Input", layout, input);
        return layout;
    }

    static RectTransform Child(string name, Transform parent, params Type[] components)
    {
        // RectTransform is always appended, so the GameObject constructor makes it the transform
        // and the cast below holds.
        var transform = new GameObject(name, components.Append(typeof(RectTransform)).ToArray()).transform;
        transform.SetParent(parent);
        return (RectTransform)transform;
    }

    static void Text(string name, Transform parent, string text = "")
    {
        // With no text given the label is "".
        Child(name, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().text = text;
    }

    // As Unity's loader assigns the panel's private serialized fields
    static RectTransform Assign(ControlPanelUnityUI ui, string field, RectTransform prefab)
    {
        // Stores the GameObject, not the RectTransform; a field name that doesn't exist gives null
        // from GetField and throws on SetValue.
        typeof(ControlPanelUnityUI).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ui, prefab.gameObject);
        return prefab;
    }
}

public static class Program
{
    public static void Main()
    {
        var (manager, _) = ExampleScene.Build(ControlPanelUnityUI.State.Visible);
        // Three frames of 0.05 s leave Time.time at 0.15; Start runs in the first.
        Host.Frame(3);
        Host.Print(manager.transform);
    }
}
