/*
 * Exercises small scene scripts one at a time. Each test adds one component and drives frames,
 * time or mouse input through Engine and Input. It then checks the transform, material, text or
 * animator state the component leaves. Unity's == on Vector3, Quaternion and Color compares
 * approximately, so those checks use Assert.True with == instead of the exact Assert.Equal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SceneScriptTests : EngineTest
{
    [Fact]
    public void CursorOscillationFollowsTheSineFromTheFirstFrame()
    {
        var cursor = Add<CursorOscillation>();
        cursor.speed = 2f;
        cursor.amplitude = 3f;
        Engine.RunFrames(10);
        // The expected height is a base of 1 plus sin(time × speed) × amplitude, compared to four
        // decimal places after ten frames.
        Assert.Equal(1f + Mathf.Sin(Time.time * 2f) * 3f, cursor.transform.localPosition.y, 4);
    }

    [Fact]
    public void TrailPivotRotationTurnsAboutZAtItsSpeed()
    {
        var pivot = Add<TrailPivotRotation>();
        pivot.rotationSpeed = 90f;
        Engine.Run(1f);
        // 90 degrees per second for one second makes a quarter turn about Z.
        Assert.True(pivot.transform.localRotation == Quaternion.Euler(0, 0, 90));
    }

    [Fact]
    public void CharacterSpinTurnsItsTargetWithAHorizontalDrag()
    {
        var spin = Add<CharacterSpin>();
        Input.SetMouse("down", 100, 100);
        Engine.Step();
        Input.SetMouse("hold", 200, 150);
        Engine.Step();
        // A drag of 100 pixels right and 50 up turns the target -50 degrees about Y. That is half
        // a degree per horizontal pixel, against the drag's direction. The vertical move adds no
        // tilt, and the script's own transform stays put.
        Assert.True(spin.target.localRotation == Quaternion.Euler(0, -50, 0));
        Assert.True(spin.transform.localRotation == Quaternion.identity);
    }

    [Fact]
    public void DisableOnAwakeHidesUntilSetEnabled()
    {
        var hidden = Add<DisableOnAwake>();
        Assert.False(hidden.gameObject.activeSelf);
        hidden.SetEnabled();
        Assert.True(hidden.gameObject.activeInHierarchy);
    }

    [Fact]
    public void FpsCounterShowsTheFrameRate()
    {
        Add<FPSCounter>();
        Engine.RunFrames(3);
        Assert.Contains("30.0 fps", Engine.GuiLabels);
    }

    [Fact]
    public void ScrollBarSnapSnapsOnlyWithinAQuarterStep()
    {
        var snap = Add<ScrollBarSnap>();
        Engine.Step();
        snap.mainScrollbar.value = 0.13f;
        snap.ScreenSnap();
        // 0.13 is 0.005 from the 0.125 step, inside a quarter step of 0.03125, so it snaps. 0.19
        // is 0.065 and 0.06 from its neighbours 0.125 and 0.25, so it stays.
        Assert.Equal(0.125f, snap.mainScrollbar.value);
        snap.mainScrollbar.value = 0.19f;
        snap.ScreenSnap();
        Assert.Equal(0.19f, snap.mainScrollbar.value);
    }

    [Fact]
    public void PointsTestCameraStartsAtTheObjectAndEasesAfterOneSecond()
    {
        var points = Add<PointsTestDestinationAndLook>();
        Engine.Step();
        Assert.Equal(points.transform.position, points.MyCamera.position);
        Assert.Equal(1, Vector3.Dot(points.MyCamera.forward, Vector3.forward), 3);
        // The camera is unparented, so moving the object to x 10 leaves the camera behind; only
        // the script can bring it over.
        points.MyCamera.SetParent(null);
        points.transform.position = new Vector3(10, 0, 0);
        Engine.Run(0.5f);
        Assert.Empty(points.GetComponent<Animator>().triggers);
        Engine.Run(0.6f);
        Assert.Contains("StartAnimation", points.GetComponent<Animator>().triggers);
        // There is no trigger at 0.5 seconds but there is one by 1.1. The camera then lies
        // strictly between 0 and 10, so it eases rather than jumping.
        Assert.InRange(points.MyCamera.position.x, 0.1f, 9.9f);
    }

    [Fact]
    public void BezierCurveOfThreePointsIsQuadratic()
    {
        var curve = new BezierCurve();
        foreach (var p in new[] { new Vector3(0, 0, 0), new Vector3(1, 2, 0), new Vector3(2, 0, 0) })
            curve.Points.Add(new GameObject("p") { transform = { position = p } }.transform);
        // For three points, t = 0.5 weights them 0.25, 0.5 and 0.25. That gives x = 0.5 + 0.5 = 1
        // and y = 0.5 × 2 = 1, and t = 1 returns the last point.
        Assert.True(curve.GetPosition(0.5f) == new Vector3(1, 1, 0));
        Assert.True(curve.GetPosition(1f) == new Vector3(2, 0, 0));
    }

    [Fact]
    public void ScreenEffectTintsFromTransparentThenFadesAndDestroysItsController()
    {
        new GameObject("camera").AddComponent<Camera>();
        var effects = Add<ScreenEffectsController>();
        Engine.Step();
        effects.ViewScreenColoredEffect(Color.red);
        Material material = effects.ScreenColorEffect.GetComponent<Renderer>().material;
        Assert.True(effects.ScreenColorEffect.activeSelf);
        Assert.Equal(0f, material.GetColor("_TintColor").a);
        Engine.Run(0.1f);
        float peak = material.GetColor("_TintColor").a;
        Assert.True(peak > 0.3f);
        Engine.Run(0.45f);
        Assert.True(material.GetColor("_TintColor").a < peak);
        // Unity's == reports a destroyed object as null, so this shows the controller destroyed
        // itself once the fade had run.
        Assert.True(effects == null);
    }

    [Fact]
    public void BodyBloodTintLiesBetweenItsColours()
    {
        var blood = Add<BodyBlood>();
        blood.LowBloodColor = Color.red;
        blood.MaxBloodColor = Color.white;
        blood.SetBlood(0.5f);
        // Half blood mixes red (1, 0, 0) and white (1, 1, 1) into (1, 0.5, 0.5). A value of 3
        // gives plain white, as if held at 1.
        Assert.True(blood.GetComponent<Renderer>().material.GetColor("_TintColor") == new Color(1, 0.5f, 0.5f));
        blood.SetBlood(3f);
        Assert.True(blood.GetComponent<Renderer>().material.GetColor("_TintColor") == Color.white);
    }

    [Fact]
    public void EnvironmentObjectScrollsWrapsAndPlaysRandomClips()
    {
        var environment = Add<EnvironmentObject>();
        environment.animOffset = EnvironmentObject.AnimateOffset.X;
        environment.OffsetSpeed = 0.9f;
        environment.PlayRandomAnimation = true;
        Engine.Run(1f);
        Material material = environment.GetComponent<Renderer>().material;
        // At 0.9 per second the X offset reaches 0.9 after one second and 1.08 after 1.2, which
        // wraps to about 0.08.
        Assert.InRange(material.GetTextureOffset("_MainTex").x, 0.8f, 1f);
        Engine.Run(0.2f);
        Assert.InRange(material.GetTextureOffset("_MainTex").x, 0f, 0.2f);
        var played = new HashSet<string>();
        // Clips are picked at random, so sixty one-second samples are taken before the wave clip
        // is required to have appeared.
        for (int i = 0; i < 60; i++)
        {
            Engine.Run(1f);
            played.Add(environment.GetComponent<Animation>().playing);
        }
        Assert.Contains("wave", played);
    }

    [Fact]
    public void GuiEffectFlareSlidesFadesAndPlaysItsParticles()
    {
        var effect = Add<EnviromenGUIEffect>();
        Engine.Run(0.2f);
        float x = effect.transform.localPosition.x;
        Assert.InRange(x, -199f, -100f);
        Assert.True(effect.ParticleEffect.isPlaying);
        Assert.InRange(effect.GetComponent<Image>().material.GetColor("_TintColor").a, 0.01f, 0.6f);
        Engine.Run(0.3f);
        Assert.True(effect.transform.localPosition.x > x);
    }

    [Fact]
    public void LoadingDotsAddADotEveryPointFourSeconds()
    {
        var dots = Add<GUI_LoadingDots>();
        Engine.Run(0.5f);
        // Each dot is a space-and-period pair added every 0.4 seconds: one dot by 0.5 seconds, two
        // by 0.9.
        Assert.Equal(" .", dots.GetComponent<Text>().text);
        Engine.Run(0.4f);
        Assert.Equal(" . .", dots.GetComponent<Text>().text);
    }

    [Fact]
    public void WorldSpaceTextMessageSetsItsText()
    {
        var message = Add<WorlSpaceTextMessage>();
        message.SetText("Hello");
        Assert.Equal("Hello", Field<Text>(message, "TextObject").text);
    }
}
