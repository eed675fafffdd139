/*
 * xUnit tests of GameManager running on the stub engine: each boots a manager through SceneTest's
 * helpers, advances frames and asserts on the camera rect, the overlays, the loading flow, Time
 * values, mixer decibels and tween results. Timings are asserted in ranges or with tolerances,
 * since progress is only seen at frame steps.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameManagerTests : SceneTest
{
    /// <summary>
    /// Tween targets; Assert.Equal on Color compares all four fields exactly, as the struct has no
    /// equality of its own.
    /// </summary>
    static readonly Color red = new Color(1, 0, 0, 1);
    static readonly Color blue = new Color(0, 0, 1, 1);

    /// <summary>
    /// Portrait: a 9:16 view 1080 wide is 1920 tall, 0.8 of 2400, centred at y 0.1. Landscape: at
    /// full height 1080 it is 607.5 wide, 0.316 of 1920, with x = (1 - 0.316) / 2 ≈ 0.342.
    /// </summary>
    [Theory]
    [InlineData(1080, 2400, 0, 0.1f, 1, 0.8f)]
    [InlineData(1920, 1080, 0.342f, 0, 0.316f, 1)]
    public void Boot_FitsA9By16ViewAndKeepsOneManager(int width, int height, float x, float y, float viewWidth, float viewHeight)
    {
        GameManager first = StartManager(width, height);
        Rect rect = Camera.main.rect;
        Assert.Equal(x, rect.x, 0.001f);
        Assert.Equal(y, rect.y, 0.001f);
        Assert.Equal(viewWidth, rect.width, 0.001f);
        Assert.Equal(viewHeight, rect.height, 0.001f);
        // The stub starts targetFrameRate at -1, so 120 was set by the boot.
        Assert.Equal(120, Application.targetFrameRate);
        Assert.NotNull(GameManager.controls);
        Assert.Same(first.instances.dialogsActors, GameManager.dialogActors);
        Assert.NotNull(Overlay("overlayTalking"));
        Assert.Equal("FadeOut", Overlay("overlayFadeout").sortingLayerName);

        // A second GameManager: copy == null passes only if its object was destroyed, as the
        // stub's == treats destroyed objects as null; the first stays the static instance.
        GameObject copy = Make("GameManager copy");
        copy.AddComponent<GameManager>();
        Assert.True(copy == null);
        Assert.Same(first, GameManager.gameManager);
    }

    [Fact]
    public void LoadScene_FadesOutShowsTheLoadingSceneThenFadesIn_EvenFromAPause()
    {
        StartManager();
        SpriteRenderer overlay = Overlay("overlayFadeout");
        GameManager.SetGameSpeed(0);
        GameManager.LoadScene("Level", true, true);
        // The call alone lifts the pause set just before it.
        Assert.Equal(1, Time.timeScale);

        // Half a second into the fade out, alpha is about 0.5.
        Run(0.5f);
        Assert.True(overlay.enabled);
        Assert.InRange(overlay.color.a, 0.4f, 0.6f);
        RunUntil(() => ActiveScene == "Loading");
        // On the loading scene the overlay is off yet keeps alpha 1.
        Assert.False(overlay.enabled);
        Assert.Equal(1, overlay.color.a);
        // From Loading to Level takes about one second; the upper bound leaves room for a few
        // frames.
        Assert.InRange(RunUntil(() => ActiveScene == "Level"), 1, 1.1f);
        Run(0.5f);
        Assert.True(overlay.enabled);
        Assert.InRange(overlay.color.a, 0.4f, 0.6f);
        RunUntil(() => !overlay.enabled);
        Assert.Equal(0, overlay.color.a);
    }

    [Fact]
    public void LoadScene_AFadeInAloneStartsFromOpaque()
    {
        StartManager();
        SpriteRenderer overlay = Overlay("overlayFadeout");
        // Only a fade in: the overlay is already on and opaque when the scene arrives.
        GameManager.LoadScene("FadeInLevel", false, true, false);
        RunUntil(() => ActiveScene == "FadeInLevel");
        Assert.True(overlay.enabled);
        Assert.Equal(1, overlay.color.a);
        RunUntil(() => !overlay.enabled);
        Assert.Equal(0, overlay.color.a);
    }

    [Fact]
    public void LoadScene_ASecondLoadReplacesTheFirst()
    {
        StartManager();
        List<string> scenes = new List<string>();
        GameManager.LoadScene("First", true, true);
        Run(0.5f);
        GameManager.LoadScene("Second", true, true, false);
        // Records the active scene on every frame, so a frame on which First had become active
        // would show in the list.
        RunUntil(() =>
        {
            scenes.Add(ActiveScene);
            return ActiveScene == "Second" && !Overlay("overlayFadeout").enabled;
        });
        Assert.DoesNotContain("First", scenes);
    }

    [Fact]
    public void SetGameSpeed_ScalesTimeAndThePhysicsStep_AndZeroPausesTweens()
    {
        StartManager();
        GameManager.SetGameSpeed(0.5f);
        Assert.Equal(0.5f, Time.timeScale);
        // 0.02 × 0.5: the stub's default step, scaled like timeScale.
        Assert.Equal(0.01f, Time.fixedDeltaTime, 0.0001f);

        CanvasGroup group = Make("Group").AddComponent<CanvasGroup>();
        // At speed 0, two seconds of frames leave the alpha at 1; at speed 1, 1.1 s covers the 1 s
        // tween.
        GameManager.SetGameSpeed(0);
        GameManager.SetAlpha(group, 0, 1);
        Run(2);
        Assert.Equal(1, group.alpha);
        GameManager.SetGameSpeed(1);
        Run(1.1f);
        Assert.Equal(0, group.alpha);
    }

    [Fact]
    public void Overlays_ToggleOnWithTheirConfiguredColourAndOff()
    {
        StartManager();
        SpriteRenderer talking = Overlay("overlayTalking");
        SpriteRenderer fade = Overlay("overlayFadeout");

        GameManager.ToggleOverlayTalking();
        GameManager.ToggleOverlayFadeout();
        Assert.True(talking.enabled);
        Assert.Equal(manager.tweakables.overlayColorTalking, talking.color);
        Assert.True(fade.enabled);
        Assert.Equal(manager.tweakables.overlayColorFadeout, fade.color);

        GameManager.ToggleOverlayTalking();
        GameManager.ToggleOverlayFadeout();
        Assert.False(talking.enabled);
        Assert.False(fade.enabled);
    }

    [Fact]
    public void ExitGame_QuitsTheApplication()
    {
        bool quit = false;
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        GameManager.ExitGame();
        Application.quitting -= onQuit;
        Assert.True(quit);
    }

    [Fact]
    public void Volume_WritesDecibelsToTheMixerAndKeepsTheSliderValue()
    {
        StartManager();
        Slider slider = Make("Slider").AddComponent<Slider>();
        slider.value = 0.5f;
        GameManager.SetVolumeSound(slider);
        slider.value = 1;
        GameManager.SetVolumeMusic(slider);

        manager.instances.audioMixer.GetFloat("VolumeSound", out float sound);
        manager.instances.audioMixer.GetFloat("VolumeMusic", out float music);
        // 20 × log10(0.5) ≈ -6.02 dB, and 20 × log10(1) = 0 dB.
        Assert.Equal(-6.02f, sound, 0.01f);
        Assert.Equal(0, music, 0.0001f);
        // The getters give the slider values back, not the decibels.
        Assert.Equal(0.5f, GameManager.GetVolumeSound());
        Assert.Equal(1, GameManager.GetVolumeMusic());
    }

    [Fact]
    public void Tweens_ReachTheirTargetAfterDelayAndLength_HalfwayAtHalf()
    {
        StartManager();
        GameObject target = Make("Target");
        SpriteRenderer renderer = target.AddComponent<SpriteRenderer>();
        Image image = target.AddComponent<Image>();
        TextMeshProUGUI text = target.AddComponent<TextMeshProUGUI>();
        CanvasGroup group = target.AddComponent<CanvasGroup>();
        VertexGradient gradient = new VertexGradient { topLeft = red, topRight = red, bottomLeft = blue, bottomRight = blue };
        // Starts at alpha 0.5 so the test shows SetColor leaves alpha alone: it stays exactly 0.5
        // while the colour moves.
        renderer.color = new Color(1, 1, 1, 0.5f);

        GameManager.SetColor(renderer, red, 1, 0.5f);
        GameManager.SetColor(image, red, 1, 0.5f);
        GameManager.SetColor(text, red, 1, 0.5f);
        GameManager.SetGradient(text, gradient, 1, 0.5f);
        GameManager.SetAlpha(image, 0, 1, 0.5f);
        GameManager.SetAlpha(text, 0, 1, 0.5f);
        GameManager.SetAlpha(group, 0, 1, 0.5f);
        // Still within the 0.5 s delay, so the image is untouched white.
        Run(0.5f);
        Assert.Equal(Color.white, image.color);
        Run(0.5f);
        // At 1 s, 0.5 s into the 1 s tween, green is halfway from 1 to 0; the group alpha
        // likewise.
        Assert.Equal(0.5f, renderer.color.g, 0.05f);
        Assert.Equal(0.5f, renderer.color.a);
        Assert.Equal(0.5f, group.alpha, 0.05f);
        // 1.6 s passes the 1.5 s end, so every value must match its target exactly.
        Run(0.6f);
        Assert.Equal(new Color(1, 0, 0, 0.5f), renderer.color);
        // The colour and alpha tweens on one image both land: red with alpha 0.
        Assert.Equal(new Color(1, 0, 0, 0), image.color);
        Assert.Equal(new Color(1, 0, 0, 0), text.color);
        Assert.Equal(gradient, text.colorGradient);
        Assert.Equal(0, group.alpha);
    }

    [Fact]
    public void Tweens_ASecondTweenOfTheSameKindStopsTheFirst_NotOneOfTheOtherKind()
    {
        StartManager();
        Image image = Make("Image").AddComponent<Image>();
        GameManager.SetColor(image, red, 2);
        // A colour and an alpha tween run side by side over 2 s.
        GameManager.SetAlpha(image, 0, 2);
        Run(0.2f);
        // Replaces only the colour tween; the alpha tween still ends at 0, giving blue with alpha
        // 0.
        GameManager.SetColor(image, blue, 0.5f);
        Run(3);
        Assert.Equal(new Color(0, 0, 1, 0), image.color);
    }
}
