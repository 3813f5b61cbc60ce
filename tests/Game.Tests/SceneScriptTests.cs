using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SceneScriptTests : EngineTest
{
    private static void SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    [Fact]
    public void CursorOscillationMovesLocalYBySine()
    {
        var cursor = Add<CursorOscillation>();
        Engine.RunFrames(10);
        float y = cursor.transform.localPosition.y;
        Engine.Step();
        Assert.NotEqual(y, cursor.transform.localPosition.y);
    }

    [Fact]
    public void LoadingDotsAddADotEveryPointFourSeconds()
    {
        var dots = Add<GUI_LoadingDots>();
        Engine.Run(0.5f);
        Assert.Equal(" .", dots.GetComponent<Text>().text);
        Engine.Run(0.4f);
        Assert.Equal(" . .", dots.GetComponent<Text>().text);
    }

    [Fact]
    public void FpsCounterShowsTheFrameRate()
    {
        Add<FPSCounter>();
        Engine.RunFrames(3);
        Assert.Contains("30.0 fps", Engine.GuiLabels);
    }
}
