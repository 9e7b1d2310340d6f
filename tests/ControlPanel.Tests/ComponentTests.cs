using BellaVio.ControlPanel;
using BellaVio.ControlPanel.UnityIOSBridge;
using UnityEngine;
using Xunit;

public class ComponentTests
{
    public ComponentTests()
    {
        Host.NewScene();
    }

    [Fact]
    public void ScalerClampsScaleAndSetsAnchorAndLocalScale()
    {
        var scaler = new GameObject("Panel", typeof(RectTransform)).AddComponent<ControlPanelUnityUIScaler>();
        scaler.scale = 0.05f;
        scaler.gameObject.SendMessage("OnValidate");
        var rect = (RectTransform)scaler.transform;
        Assert.Equal(0.1f, scaler.scale);
        Assert.Equal(-9f, rect.anchorMin.y, 4);
        Assert.Equal(0.1f, rect.localScale.x);
    }

    [Fact]
    public void EnableOnStartEnablesItsComponent()
    {
        var demo = new GameObject("Player").AddComponent<Demo>();
        demo.enabled = false;
        demo.gameObject.AddComponent<EnableOnStart>().component = demo;
        Host.Frame();
        Assert.True(demo.enabled);
    }

    [Fact]
    public void GuidedAccessQueryReachesTheNativeSide()
    {
        Assert.False(Accessibility.IOSUIAccessibilityIsGuidedAccessEnabled());
    }
}
