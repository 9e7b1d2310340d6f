using System;
using System.IO;
using System.Linq;
using BellaVio.ControlPanel;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions.ColorPicker;
using Xunit;

// The example's scene with its panel, run frame by frame on the stand-in
public class PanelTests : IDisposable
{
    readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
    ControlPanelManager manager;
    ControlPanelUnityUI ui;
    Demo demo;

    public PanelTests()
    {
        Build(ControlPanelUnityUI.State.Visible);
    }

    public void Dispose()
    {
        File.Delete(file);
    }

    void Build(ControlPanelUnityUI.State state)
    {
        (manager, demo) = ExampleScene.Build(state, file);
        ui = manager.controlPanelUnityUI;
    }

    Transform Control(string name)
    {
        return ui.root.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
    }

    T In<T>(string name)
    {
        return Control(name).GetComponentInChildren<T>();
    }

    static string Title(Transform layout)
    {
        return layout.Find("Title").GetComponent<TMP_Text>().text;
    }

    static string[] Names(Transform parent, Func<Transform, string> name)
    {
        return parent.Cast<Transform>().Select(name).ToArray();
    }

    static void Type(TMP_InputField field, string text)
    {
        field.text = text;
        field.onEndEdit.Invoke(text);
    }

    [Fact]
    public void StartBuildsOnePanelFromBindingsAndAutoUI()
    {
        manager.controls.List.Insert(0, new MemberBindingInfo { type = "", member = "", displayPath = "" });
        manager.controls.List.Add(new MemberBindingInfo { instance = demo.transform, member = "Find", displayPath = "Audio/Find" });
        Host.Frame();

        Assert.Equal(new[] { "Time", "Space", "Jump", "Space", "Load", "Save", "Group", "Group", "Group", "Group", "Space" }, Names(ui.root, t => t.name));
        var groups = ui.root.Cast<Transform>().Where(t => t.name == "Group").ToDictionary(Title, t => t.Find("Item Content"));
        Assert.Equal(new[] { "Stats", "Audio", "Player.Demo", "Physics" }, groups.Keys);
        Assert.Equal(new[] { "Summary", "Jump" }, Names(groups["Stats"], t => t.name));
        Assert.Equal(new[] { "Volume" }, Names(groups["Audio"], Title));
        Assert.Equal(new[] { "Count", "speed", "title", "paused", "quality", "position", "tint", "level" }, Names(groups["Player.Demo"], Title));
        Assert.Equal(new[] { "Gravity" }, Names(groups["Physics"], Title));
    }

    [Fact]
    public void SaveAndLoadButtonsWriteAndApplyTheSettingsFile()
    {
        Host.Frame();
        int saved = 0, loading = 0;
        manager.onAfterSave.AddListener(() => saved++);
        manager.onBeforeLoad.AddListener(() => loading++);
        Control("Save").GetComponent<Button>().onClick.Invoke();
        Assert.True(File.Exists(file));
        Assert.Equal(1, saved);

        (demo.count, demo.tint, demo.quality, demo.Volume) = (9, new Color(), Demo.Quality.Low, 1);
        Control("Load").GetComponent<Button>().onClick.Invoke();
        Assert.Equal(1, loading);
        Assert.Equal((3, new Color(1, 0, 0, 1), Demo.Quality.Medium, 0.5f), (demo.count, demo.tint, demo.quality, demo.Volume));
    }

    [Fact]
    public void LoadWithoutFileWarnsAndChangesNothing()
    {
        Host.Frame();
        demo.count = 9;
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        manager.LoadSettings();
        Console.SetOut(console);
        Assert.Contains("Warning: Could not load Control Panel from " + file, output.ToString());
        Assert.Equal(9, demo.count);
    }

    [Fact]
    public void NumberControlsSetWholeAndRealNumbersAndVectors()
    {
        // a prefab saved with its unused slider hidden, and a ranged short
        var prefabs = SceneManager.GetActiveScene().GetRootGameObjects().First(g => g.name == "Prefabs");
        prefabs.transform.Find("Number").Find("Slider W").gameObject.SetActive(false);
        var lamp = new GameObject("Lamp").AddComponent<Lamp>();
        manager.controls.List.Add(new MemberBindingInfo { instance = lamp, member = "steps", displayPath = "steps", range = new Vector2(0, 10) });
        Host.Frame();
        lamp.steps = 4;
        Host.Frame();
        Assert.Equal(4f, In<NumberParameterControl>("steps").sliderX.value);
        Type(In<TMP_InputField>("count"), "5");
        Type(In<TMP_InputField>("gravity"), "1.5");
        Assert.Equal((5, 1.5f), (demo.count, demo.gravity));

        var speed = In<NumberParameterControl>("speed").sliderX;
        speed.value = 7;
        Assert.Equal(7f, demo.speed);
        demo.speed = 3;
        Host.Frame();
        Assert.Equal(3f, speed.value);

        var gravity = In<NumberParameterControl>("gravity").sliderX;
        gravity.GetComponent<EventTrigger>().OnPointerDown(null);
        gravity.value = 0.2f;
        Host.Frame(2);
        gravity.GetComponent<EventTrigger>().OnPointerUp(null);
        Assert.Equal(1.53f, demo.gravity, 3);
        Assert.Equal(0f, gravity.value);

        Type(In<NumberParameterControl>("position").fieldY, "7");
        Assert.Equal(new Vector3(1, 7, 3), demo.position);
    }

    [Fact]
    public void TextToggleColourEnumAndDropDownControlsShowAndEditTheirValues()
    {
        Host.Frame();
        Type(In<TMP_InputField>("title"), "Hello");
        In<Toggle>("paused").isOn = true;
        In<ColorPickerControl>("tint").CurrentColor = new Color(0, 1, 0, 1);
        In<TMP_Dropdown>("quality").value = 2;
        In<TMP_Dropdown>("level").value = 1;
        Assert.Equal(("Hello", true, new Color(0, 1, 0, 1), Demo.Quality.High, "Normal"), (demo.title, demo.paused, demo.tint, demo.quality, demo.level.ToString()));

        (demo.title, demo.paused, demo.tint, demo.quality, demo.level.index) = ("Bye", false, new Color(0, 0, 1, 1), Demo.Quality.Low, 2);
        Host.Frame();
        Assert.Equal(("Bye", false, new Color(0, 0, 1, 1), 0, 2), (In<TMP_InputField>("title").text, In<Toggle>("paused").isOn, In<ColorPickerControl>("tint").CurrentColor, In<TMP_Dropdown>("quality").value, In<TMP_Dropdown>("level").value));

        demo.level.Add("Expert");
        Assert.Equal("Expert", In<TMP_Dropdown>("level").options[3].text);
    }

    [Fact]
    public void InfosShowTheirValueEachFrameAndActionsInvokeTheirEvent()
    {
        Host.Frame();
        demo.count = 4;
        Host.Frame();
        Assert.Equal("<b>Summary</b>\nDemo x4", In<TMP_Text>("Summary").text);
        Assert.Equal("<b>Time</b>\n" + Time.time, In<TMP_Text>("Time").text);

        foreach (var jump in ui.root.GetComponentsInChildren<Button>().Where(b => b.name == "Jump"))
            jump.onClick.Invoke();
        Assert.Equal(2, demo.jumps);
    }

    [Fact]
    public void PanelShowsAndHidesByStateHotKeyAndComboHits()
    {
        Build(ControlPanelUnityUI.State.Invisible);
        Cursor.visible = false;
        Host.Frame();
        Assert.False(ui.IsVisible());

        ui.useF1AsHotKey = true;
        Host.PressKey(KeyCode.F1);
        Host.Frame();
        Assert.True(ui.IsVisible() && Cursor.visible);
        ui.ToggleVisibile();
        Assert.False(ui.IsVisible() || Cursor.visible);

        for (int i = 0; i < 5; i++)
        {
            Host.Frame(5);
            ui.CheckCombosHit();
        }
        Assert.False(ui.IsVisible());
        Host.Frame(5);
        for (int i = 0; i < 4; i++) ui.CheckCombosHit();
        Assert.False(ui.IsVisible());
        ui.CheckCombosHit();
        Assert.True(ui.IsVisible());

        ui.SetVisibile(false);
        ui.ignoreComboHit = true;
        for (int i = 0; i < 5; i++) ui.CheckCombosHit();
        Assert.False(ui.IsVisible());
    }

    [Fact]
    public void NewFontReachesEveryText()
    {
        Host.Frame();
        var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        ui.fontAsset = font;
        Host.Frame();
        Assert.All(ui.GetComponentsInChildren<TextMeshProUGUI>(true), text => Assert.Same(font, text.font));
    }

    [Fact]
    public void ResetEmptiesThePanel()
    {
        Host.Frame();
        ui.Reset();
        Host.Frame();
        Assert.Empty(ui.root.Cast<Transform>());
    }
}
