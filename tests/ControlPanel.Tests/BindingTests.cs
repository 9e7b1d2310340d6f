using System;
using System.Collections.Generic;
using BellaVio.ControlPanel;
using UnityEngine;
using Xunit;

// The stand-in's scene, clock and keyboard are one per process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BindingTests
{
    readonly Demo demo;

    public BindingTests()
    {
        Host.NewScene();
        demo = new GameObject("Player").AddComponent<Demo>();
        demo.level.AddRange(new[] { "Easy", "Normal", "Hard" });
    }

    static MemberBindingInfo Info(UnityEngine.Object instance, string member, string type = "")
    {
        return new MemberBindingInfo { instance = instance, type = type, member = member, displayPath = member };
    }

    RuntimeParameter Bind(string member)
    {
        return RuntimeParameter.Create(Info(demo, member));
    }

    [Theory]
    [InlineData("count", "5", "5")]
    [InlineData("title", "Hi", "Hi")]
    [InlineData("paused", "True", "True")]
    [InlineData("position", "{\"x\":4,\"y\":5,\"z\":6}", "{\"x\":4,\"y\":5,\"z\":6}")]
    [InlineData("tint", "{\"r\":0,\"g\":1,\"b\":0,\"a\":1}", "{\"r\":0,\"g\":1,\"b\":0,\"a\":1}")]
    [InlineData("quality", "High", "High")]
    [InlineData("quality", "0", "Low")]
    [InlineData("level", "Hard", "Hard")]
    [InlineData("Volume", "0.25", "0.25")]
    public void BindsAMemberAndSetsItFromText(string member, string text, string expected)
    {
        var p = Bind(member);
        p.Value = text;
        Assert.Equal(expected, Bind(member).SerializedValue);
    }

    [Fact]
    public void BindsMethodsStaticMembersPathsAndRanges()
    {
        var setActive = RuntimeParameter.Create(Info(demo.gameObject, "SetActive"));
        Assert.False(demo.gameObject.activeSelf);
        setActive.Value = "True";
        Assert.True(demo.gameObject.activeSelf);
        Assert.Equal("Player.SetActive", setActive.UniquePath);

        var lamp = new GameObject("Lamp").AddComponent<Lamp>();
        RuntimeParameter.Create(Info(lamp, "Say")).Value = "Hi";
        Assert.Equal("Hi", lamp.said);

        var visible = RuntimeParameter.Create(Info(null, "visible", "UnityEngine.Cursor, UnityEngine"));
        visible.Value = "False";
        Assert.False(Cursor.visible);
        Assert.Equal("UnityEngine.Cursor.visible", visible.UniquePath);

        var speed = Bind("speed");
        Assert.Equal("Player.Demo.speed", speed.UniquePath);
        Assert.Equal(new Vector2(0, 10), speed.Range);
    }

    [Fact]
    public void BindingRulesKeepValuesAndReportWhatCannotBeBound()
    {
        Bind("count").Value = "many";
        Assert.Equal(3, demo.count);
        Bind("level").Value = "Expert";
        Assert.Equal("Easy", demo.level.ToString());
        Assert.Null(Bind("transform"));
        Assert.Null(RuntimeParameter.Create(Info(null, "x", "NoSuchType")));
        Assert.Null(RuntimeParameter.Create(Info(null, "count")));
        Assert.Null(RuntimeParameter.Create(Info(null, "", "UnityEngine.Time, UnityEngine")));
        Assert.Throws<ArgumentException>(() => Bind("missing"));
    }

    [Fact]
    public void SerializerAppliesSavedValuesByUniquePath()
    {
        var serializer = new ControlPanelSerializer();
        foreach (var member in new[] { "count", "position", "quality", "level" })
            serializer.AddControl(Bind(member));
        demo.level.index = 2;
        string json = serializer.Serialize();
        var setting = serializer.GetSetting();

        (demo.count, demo.position, demo.quality, demo.level.index) = (9, new Vector3(), Demo.Quality.Low, 0);
        serializer.DeSerialize(json);
        Assert.Equal((3, new Vector3(1, 2, 3), Demo.Quality.Medium, "Hard"), (demo.count, demo.position, demo.quality, demo.level.ToString()));

        demo.count = 9;
        serializer.SetSetting(setting);
        Assert.Equal(3, demo.count);
    }

    [Fact]
    public void SimpleParameterIsTypedBySavedSettingAndCallsBackOnChange()
    {
        var serializer = new ControlPanelSerializer();
        serializer.AddControl(Bind("count"));
        serializer.AddControl(Bind("position"));
        serializer.AddControl(Bind("quality"));
        var saved = serializer.GetSetting().controls;

        Assert.Equal(new Vector3(1, 2, 3), SimpleParameter.Create(saved[1], null).Value);
        Assert.Equal(Demo.Quality.Medium, SimpleParameter.Create(saved[2], null).Value);
        int changes = 0;
        var count = SimpleParameter.Create(saved[0], () => changes++);
        var seen = new List<int>();
        foreach (var text in new[] { "4", "4", "5", "4" })
        {
            count.Value = text;
            seen.Add(changes);
        }
        Assert.Equal(4, count.Value);
        Assert.Equal(new[] { 1, 1, 2, 3 }, seen);

        saved[0].value = "many";
        Assert.Equal(0, SimpleParameter.Create(saved[0], null).Value);
    }

    [Fact]
    public void HelperListsBindableMembers()
    {
        var items = MemberBindingInfoHelper.objectItems[typeof(Demo)];
        Assert.Equal("gravity (AutoUI: Physics/Gravity)", items["gravity"].name);
        Assert.True(items["Volume"].canRead && items["Volume"].canWrite);
        Assert.True(items["Summary"].canRead && !items["Summary"].canWrite);
        Assert.False(items.ContainsKey("transform"));
        Assert.True(MemberBindingInfoHelper.globalItems[typeof(Time)].ContainsKey("time"));

        var info = Info(demo, "speed");
        Assert.Equal(typeof(Demo).GetField("speed"), MemberBindingInfoHelper.GetMemberInfo(info));
        Assert.Equal(typeof(float), MemberBindingInfoHelper.GetType(info));
        Assert.True(MemberBindingInfoHelper.Supported(typeof(Demo.Quality)));
        Assert.False(MemberBindingInfoHelper.Supported(typeof(double)));
        Assert.True(MemberBindingInfoHelper.CanHaveRange(typeof(int)));
        Assert.False(MemberBindingInfoHelper.CanHaveRange(typeof(string)));
    }
}

// A user's component with an overloaded method and a short
public class Lamp : MonoBehaviour
{
    public short steps;
    public string said = "";

    public void Say(string text) { said = text; }
    public void Say(int times) { said = new string('!', times); }
}
