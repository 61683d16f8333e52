/*
 * Checks the small tween and UI effect components one by one. Each test builds a bare game object,
 * fills its private fields through Make or Set, and steps the engine by chosen seconds so the
 * tween can be sampled at known points. UI makes an object with a RectTransform and either returns
 * it or adds the requested component. Two tests load the boot scene to check the music controller
 * and the camera switcher in place. Sounds are observed through MasterAudio.Played, and saved
 * volumes through PlayerPrefs.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using DesertWars;
using DG.Tweening;
using PlanetCommander;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class TweenTests : SceneTest
{
    /// <summary>
    /// Vector3's == allows a tiny float error, so eased positions can be written as exact values.
    /// The failure message prints both vectors.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(expected == actual, expected + " != " + actual);

    static T UI<T>(string name) where T : Component
    {
        var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        // When T is RectTransform, the cast returns the transform itself. Any other T is added as
        // a new component.
        return rect as T ?? rect.gameObject.AddComponent<T>();
    }

    [Fact]
    public void TweenAlphaPulsesTheMaterialEndlessly()
    {
        // A tween created elsewhere must stay active after TweenAlpha starts, so TweenAlpha must
        // not stop every tween.
        var other = DOTween.To(() => 0f, x => { }, 1f, 5f);
        var image = UI<Image>("Glow");
        image.material = new Material(Shader.Find("UI/Default")) { color = new Color(1, 1, 1, 0.3f) };
        image.gameObject.AddComponent<TweenAlpha>();
        Assert.True(other.IsActive());
        Engine.Step(0.01f);
        // The alpha jumps from 0.3 to 1, falls to 0 over 0.5 s and rises back over the next 0.5 s,
        // and it keeps repeating.
        Assert.Equal(1f, image.material.color.a, 3);
        Engine.Step(0.5f);
        Assert.Equal(0f, image.material.color.a, 3);
        Engine.Step(0.5f);
        Assert.Equal(1f, image.material.color.a, 3);
    }

    [Fact]
    public void TweenAnimationPulsesOnEnableAndResetsOnDisable()
    {
        RectTransform target = UI<RectTransform>("Target"), effect = UI<RectTransform>("Effect");
        effect.localScale = Vector3.zero;
        var pulse = Make<TweenAnimation>("Pulse", "_target", target, "_effect", effect, "_duration", 0.3f, "_backDuration", 0.2f);
        Engine.Step(0.3f);
        // After the 0.3 s forward part, the target is at twice its size and the effect at four
        // times. The 0.2 s back part returns them to one and zero in x and y.
        Near(new Vector3(2, 2, 1), target.localScale);
        Near(new Vector3(4, 4, 1), effect.localScale);
        Engine.Step(0.2f);
        Near(new Vector3(1, 1, 1), target.localScale);
        Near(new Vector3(0, 0, 1), effect.localScale);
        // Turning the object off and on restarts the pulse. Disabling it mid-pulse must restore
        // the full rest scales, not leave a partial scale.
        pulse.gameObject.SetActive(false);
        pulse.gameObject.SetActive(true);
        Engine.Step(0.1f);
        pulse.gameObject.SetActive(false);
        Engine.Step(0.1f);
        Near(Vector3.one, target.localScale);
        Near(Vector3.zero, effect.localScale);
    }

    [Fact]
    public void TweenToPositionSlidesAwayAndBackToItsOrigin()
    {
        var scroll = UI<ScrollRect>("Scroll");
        var go = new GameObject("Panel");
        // The object stays inactive while its fields are set, so every value is in place before
        // the component is enabled.
        go.SetActive(false);
        go.transform.localPosition = new Vector3(0, 0, 5);
        var slide = go.AddComponent<TweenToPosition>();
        foreach (var (field, value) in new (string, object)[] { ("_offset", new Vector2(300, 0)), ("_playOnStart", true), ("_delay", 0.3f),
                     ("_durationToOrigin", 0.5f), ("_durationToAway", 0.2f), ("_scrollRect", scroll.gameObject) })
            Set(slide, field, value);
        go.SetActive(true);
        Engine.Step(0.25f);
        // At 0.25 s, still inside the 0.3 s delay, the panel sits at the (300, 0) offset with z at
        // 0, while its origin keeps z at 5.
        Near(new Vector3(300, 0, 0), go.transform.localPosition);
        Assert.Equal(ScrollRect.MovementType.Unrestricted, scroll.movementType);
        Engine.Step(0.5f);
        Near(new Vector3(0, 0, 5), go.transform.localPosition);
        // The scroll rect stays unrestricted while the panel moves. Only after the slide has ended
        // does it go back to elastic.
        Assert.Equal(ScrollRect.MovementType.Unrestricted, scroll.movementType);
        Engine.Step(1f);
        Assert.Equal(ScrollRect.MovementType.Elastic, scroll.movementType);
    }

    [Fact]
    public void ImageBlinkAlphaBlinksOnEnableAndRestoresOnDisable()
    {
        var image = UI<Image>("Badge");
        image.color = new Color(1, 1, 1, 0.7f);
        var blink = Make<ImageBlinkAlpha>("Blink", "_targetImage", image, "_minAlpha", 0.2f, "_maxAlpha", 1f, "_blinkPeriod", 1f, "_loops", -1);
        // Enabling sets the alpha straight to the 0.2 minimum. With a 1 s period, it climbs to 1
        // in 0.5 s and falls back in the next 0.5 s.
        Assert.Equal(0.2f, image.color.a, 3);
        Engine.Step(0.5f);
        Assert.Equal(1f, image.color.a, 3);
        Engine.Step(0.5f);
        Assert.Equal(0.2f, image.color.a, 3);
        Engine.Step(0.25f);
        // Disabled halfway through a rise, the image gets back the 0.7 alpha it had before
        // blinking began.
        blink.gameObject.SetActive(false);
        Engine.Step(0.25f);
        Assert.Equal(0.7f, image.color.a, 3);
    }

    [Fact]
    public void ImageBlinkEffectSweepsInALoopAndResets()
    {
        Transform parent = new GameObject("Parent").transform, shine = new GameObject("Shine").transform, star = new GameObject("Star").transform;
        parent.localScale = new Vector3(2, 2, 2);
        shine.localPosition = new Vector3(-100, 20, 7);
        var effect = Make<ImageBlinkEffect>("Sweep", "_target", shine, "_parent", parent, "_onCompleteEffectTarget", star, "_speed", 1f, "_blinkInterval", 2f);
        // Start resets the parent's scale from 2 to 1.
        Near(Vector3.one, parent.localScale);
        Engine.Step(0.5f);
        Near(new Vector3(50, 20, 1.75f), shine.localPosition); // three quarters of the way to (100, 20, 0), eased out
        Engine.Step(0.8f);
        // By 1.3 s the sweep has ended, the shine is back at its start, and the star has moved up
        // by 5.
        Near(new Vector3(-100, 20, 7), shine.localPosition);
        Assert.Equal(5f, star.localPosition.y, 3);
        // Disabling the effect puts the star back at the origin.
        effect.gameObject.SetActive(false);
        Near(Vector3.zero, star.localPosition);
    }

    [Fact]
    public void ContinuesZoomEffectPulsesTheScale()
    {
        var zoom = Make<ContinuesZoomEffect>("Zoom", "_scale", 1.1f, "_duration", 0.5f, "_ease", Ease.Linear);
        zoom.transform.localScale = new Vector3(3, 3, 3);
        Engine.Step(0.01f);
        // Start resets the scale from 3 to 1. With linear easing over 0.5 s, the scale is 1.05 at
        // 0.25 s and 1.1 at 0.5 s, then returns to 1 after another 0.5 s.
        Near(Vector3.one, zoom.transform.localScale);
        Engine.Step(0.25f);
        Near(new Vector3(1.05f, 1.05f, 1.05f), zoom.transform.localScale);
        Engine.Step(0.25f);
        Near(new Vector3(1.1f, 1.1f, 1.1f), zoom.transform.localScale);
        Engine.Step(0.5f);
        Near(Vector3.one, zoom.transform.localScale);
    }

    [Fact]
    public void AdsButtonTweenerShowsHidesAndReminds()
    {
        var target = new GameObject("Shown").transform;
        target.localPosition = new Vector3(0, 120, 0);
        var ads = Make<AdsButtonTweener>("Ads", "_targetPosition", target);
        // Show and Remind are called together. At 0.2 s the remind scale is 1.1, and by 0.5 s the
        // button is at its target with scale 1. Hide then brings it back to zero in 0.5 s.
        ads.Show();
        ads.Remind();
        Engine.Step(0.2f);
        Near(new Vector3(1.1f, 1.1f, 1f), ads.transform.localScale);
        Engine.Step(0.3f);
        Near(new Vector3(0, 120, 0), ads.transform.localPosition);
        Near(Vector3.one, ads.transform.localScale);
        ads.Hide();
        Engine.Step(0.5f);
        Near(Vector3.zero, ads.transform.localPosition);
    }

    [Fact]
    public void TweenBlinkingTextPunchesOnceOnStart()
    {
        var text = Make<TweenBlinkingText>("Title", "_scale", new Vector3(0.2f, 0.2f, 0.2f), "_duration", 0.5f, "_vibrato", 10, "_elasticity", 1f);
        Engine.Step(0.025f);
        // Soon after start the punch has grown the scale past 1.1, and after 0.5 s it is back to
        // one. Enabling the object again does not punch a second time.
        Assert.True(text.transform.localScale.x > 1.1f);
        Engine.Step(0.5f);
        Near(Vector3.one, text.transform.localScale);
        text.gameObject.SetActive(false);
        text.gameObject.SetActive(true);
        Engine.Step(0.05f);
        Near(Vector3.one, text.transform.localScale);
    }

    [Fact]
    public void MusicControllerFadesMenuMusicInMainAndStopMusicFadesItOut()
    {
        BootScene.Load();
        var music = Object.FindObjectOfType<MusicController>();
        var menu = GameObject.Find("MenuMusic").GetComponent<AudioSource>();
        var battle = new[] { GameObject.Find("BattleMusic1").GetComponent<AudioSource>(), GameObject.Find("BattleMusic2").GetComponent<AudioSource>() };
        Engine.Step(1f);
        Assert.True(menu.enabled);
        Assert.Equal(1f, menu.volume, 3);
        music.PlayRandomBattleMusic();
        Engine.Step(1f);
        Assert.False(menu.enabled);
        Assert.Equal(0f, menu.volume, 3);
        // After the switch the menu source is off and silent, and exactly one of the two battle
        // sources plays at full volume.
        Assert.Single(battle, b => b.enabled && b.volume == 1f);
        // Asked for again while fading in, the menu music keeps playing.
        music.PlayMenuMusic();
        music.PlayMenuMusic();
        Engine.Step(1f);
        Assert.True(menu.enabled && menu.volume == 1f);
    }

    [Fact]
    public void SwitchCamerasWithAnimSlidesTheGarageCameraInAndOut()
    {
        BootScene.Load();
        var menu = GameObject.FindWithTag("MainCamera");
        var garage = GameObject.Find("Garage Camera").GetComponent<Camera>();
        var fix = Object.FindObjectOfType<FixUIDisappear>();
        // A garage camera left on is switched off by the startup Hide.
        garage.enabled = true;
        Engine.Step(0.6f);
        Assert.False(garage.enabled);
        var switcher = ContainerHolder.Container.Resolve<SwitchCamerasWithAnim>();
        switcher.Show();
        Engine.Step(0.01f);
        Assert.True(garage.enabled && fix.enabled);
        Engine.Step(0.6f);
        // The menu camera's viewport slides to x = -0.99, then the menu camera and FixUIDisappear
        // are both turned off.
        Assert.Equal(-0.99f, menu.GetComponent<Camera>().rect.x, 3);
        Assert.False(menu.GetComponent<Camera>().enabled || fix.enabled);
        // A second Show keeps a single garage entry in the camera stack and leaves it on top.
        switcher.Show();
        Assert.Equal(garage, menu.GetComponent<CameraStack>().TopCamera);
        Assert.Single(CameraStack.Cameras, c => c == garage);
        // Hide slides the viewport back to 0, turns the garage camera off, and makes the menu
        // camera the top again.
        switcher.Hide();
        Engine.Step(0.6f);
        Assert.Equal(0f, menu.GetComponent<Camera>().rect.x, 3);
        Assert.False(garage.enabled);
        Assert.Equal(menu.GetComponent<Camera>(), menu.GetComponent<CameraStack>().TopCamera);
    }

    [Fact]
    public void DiagonalCutSliderDrawsTheValueAsAFillWithACorner()
    {
        var parentFill = UI<RectTransform>("Bar");
        parentFill.sizeDelta = new Vector2(200, 20);
        var corner = UI<Image>("Corner");
        corner.rectTransform.sizeDelta = new Vector2(10, 20);
        var fill = UI<RectTransform>("Fill");
        // The fill is anchored and pivoted at its left middle, so its width grows to the right.
        fill.anchorMin = fill.anchorMax = fill.pivot = new Vector2(0, 0.5f);
        var points = UI<TextMeshProUGUI>("Points");
        var slider = Make<DiagonalCutSlider>("Slider", "_points", points, "_parentFill", parentFill, "_corner", corner, "_fill", fill,
            "MyValue", 50f, "MaxValue", 100f);
        // With 50 of 100, the text reads "50 100", the corner image is full, and the fill starts 8
        // to the left under the corner.
        slider.OnValueChange();
        Assert.Equal("50 100", points.text);
        Assert.Equal(1f, corner.fillAmount);
        Assert.Equal(-8f, fill.offsetMin.x);
        Assert.Equal(109f, fill.rect.width); // 100 wide plus the seam, and 8 more to the left under the corner
        // For 4 of 100, the corner fill drops to 0.8 and the fill's size delta goes to 0.
        slider.OnValueChange(4, 0, 100);
        Assert.Equal(0.8f, corner.fillAmount, 3);
        Assert.Equal(0f, fill.sizeDelta.x);
    }

    [Fact]
    public void SimpleButtonPressMovesTheGraphicDownWithAClickAndStateRedraws()
    {
        var graphic = UI<RectTransform>("Graphic");
        graphic.anchoredPosition = new Vector2(10, 20);
        var button = Make<SimpleButton>("Play", "_pressed", graphic);
        // A press moves the graphic 5 down and plays the UiClick sound. Releasing moves it back.
        button.OnPointerDown(new PointerEventData(null));
        Assert.Equal(new Vector2(10, 15), graphic.anchoredPosition);
        Assert.Equal(new[] { "UiClick" }, MasterAudio.Played);
        button.OnPointerUp(new PointerEventData(null));
        Assert.Equal(new Vector2(10, 20), graphic.anchoredPosition);
        // Setting State directly redraws the graphic the same way a press does. Disabling the
        // object resets the state to Normal and moves the graphic back up.
        button.State = ButtonState.Pressed;
        Assert.Equal(new Vector2(10, 15), graphic.anchoredPosition);
        button.gameObject.SetActive(false);
        Assert.Equal(ButtonState.Normal, button.State);
        Assert.Equal(new Vector2(10, 20), graphic.anchoredPosition);
    }

    [Fact]
    public void AudioMixerSettingsLoaderAppliesTheSavedVolumes()
    {
        // The saved volumes are written to PlayerPrefs before the loader exists, so the loader can
        // read them when it starts.
        PlayerPrefs.SetFloat("Sounds", -10f);
        PlayerPrefs.SetFloat("Music", -20f);
        MasterAudio.MasterVolumeLevel = 0.3f;
        var mixer = new AudioMixer();
        Make<AudioMixerSettingsLoader>("Loader", "_audioMixer", mixer);
        Engine.Step(0f);
        mixer.GetFloat("Sounds", out var sounds);
        mixer.GetFloat("Music", out var music);
        Assert.Equal((-10f, -20f), (sounds, music));
        // The loader sets MasterAudio's master level to 1, whatever it was before.
        Assert.Equal(1f, MasterAudio.MasterVolumeLevel);
    }
}
