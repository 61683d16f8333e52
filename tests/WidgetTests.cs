/*
 * Builds UI widgets from bare GameObjects and checks their layout and state: the recycling
 * Carousel, the dot scrollbar, grid scaling, the segmented ring, the progress bars, a countdown,
 * field navigation, the magnifier's cache, the subscription terms panel and the roulette.
 * CarouselRig builds an inactive scroll view so that a Carousel's private fields can be set
 * through Set before activation starts it, and ScrolledCarousel and Demo reuse that rig. Make
 * builds other widgets with their private fields set, and Engine.Step runs frame updates where a
 * widget changes over time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DesertWars;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class WidgetTests : SceneTest
{
    /// <summary>
    /// The new object gets a RectTransform and is parented with worldPositionStays false, so its
    /// local layout values are kept.
    /// </summary>
    static T UI<T>(string name, Component parent = null) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    // A horizontal carousel as the scene holds it: a 500 x 200 viewport, a 720-wide content grid of 100-wide cells
    // with 20 spacing, and an inactive item prefab with a label.
    static GameObject CarouselRig(out ScrollRect scroll, out GridLayoutGroup grid, out GameObject prefab)
    {
        scroll = UI<ScrollRect>("Carousel");
        // The rig is kept inactive so the Carousel only starts once its fields are set, when the
        // caller activates it.
        scroll.gameObject.SetActive(false);
        ((RectTransform)scroll.transform).sizeDelta = new Vector2(500, 200);
        var viewport = UI<RectTransform>("Viewport", scroll);
        // The viewport stretches to fill the scroll view, with its pivot at the top-left.
        viewport.anchorMin = Vector2.zero; viewport.anchorMax = Vector2.one; viewport.sizeDelta = Vector2.zero; viewport.pivot = Vector2.up;
        grid = UI<GridLayoutGroup>("Content", viewport);
        var content = (RectTransform)grid.transform;
        content.anchorMin = content.anchorMax = content.pivot = Vector2.up;
        // 720 is six cells of 100 plus their 20 spacing each: 6 × 120.
        content.sizeDelta = new Vector2(720, 200);
        grid.cellSize = new Vector2(100, 200); grid.spacing = new Vector2(20, 0);
        scroll.viewport = viewport; scroll.content = content; scroll.vertical = false;
        scroll.horizontalScrollbar = UI<Scrollbar>("Bar");
        prefab = new GameObject("Item", typeof(RectTransform));
        UI<Text>("Label", prefab.transform);
        // The prefab is inactive, so only copies the Carousel creates are shown.
        prefab.SetActive(false);
        return scroll.gameObject;
    }

    static Carousel ScrolledCarousel(List<int> bound)
    {
        var go = CarouselRig(out var scroll, out var grid, out var prefab);
        var carousel = go.AddComponent<Carousel>();
        // scrollRect and grid are private fields, so they are assigned by reflection.
        Set(carousel, "scrollRect", scroll); Set(carousel, "grid", grid);
        go.SetActive(true);
        // Ten elements; the binder names each item by its index and records every bind.
        carousel.Init(10, prefab, (item, i) => { item.name = "Item" + i; bound.Add(i); });
        Engine.Step(0.1f);
        // Scrolls 250 to the left, past two 120-wide cells.
        scroll.content.anchoredPosition = new Vector2(-250, 0);
        Engine.Step(0.1f);
        return carousel;
    }

    [Fact]
    public void CarouselInitFillsTheWindowAndItemsRecycleOnScroll()
    {
        var bound = new List<int>();
        var carousel = ScrolledCarousel(bound);
        var content = carousel.scrollRect.content;
        // The list holds every bind from both steps: 0 to 7 before the scroll, with no new indices
        // added by it.
        Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6, 7 }, bound);
        Assert.Equal("Item2 Item3 Item4 Item5 Item6 Item7", string.Join(" ", content.Cast<Transform>().Select(t => t.name)));
        // Two cells recycled shift the content by 2 × 120, so -250 + 240 = -10.
        Assert.Equal(-10f, content.anchoredPosition.x, 3);
        // Ten cells of 120 make 1200 of content, of which the 500-wide view shows 500 / 1200.
        Assert.Equal(500f / 1200f, carousel.scrollRect.horizontalScrollbar.size, 3);
    }

    [Fact]
    public void CarouselRefreshAndSetElementsCountRebind()
    {
        var bound = new List<int>();
        var carousel = ScrolledCarousel(bound);
        bound.Clear();
        carousel.Refresh();
        // Refresh rebinds only the items in view, 2 to 7.
        Assert.Equal(new[] { 2, 3, 4, 5, 6, 7 }, bound);

        bound.Clear();
        // Shrinking to 3 rebinds from 0, keeps three children and puts the content back at the
        // start.
        carousel.SetElementsCount(3);
        Engine.Step(0.1f);
        Assert.Equal(new[] { 0, 1, 2 }, bound);
        Assert.Equal(3, carousel.scrollRect.content.childCount);
        Assert.Equal(Vector2.zero, carousel.scrollRect.content.anchoredPosition);
        carousel.SetElementsCount(5);
        Engine.Step(0.1f);
        Assert.Equal(5, carousel.scrollRect.content.childCount);

        // A vertical carousel, 3 cells of 200 in a 200-high view, has only a vertical bar: at the top, then 100 of 1800 down.
        var go = CarouselRig(out var scroll, out var grid, out var prefab);
        // The bar is moved over to vertical, and horizontal scrolling is turned off.
        scroll.verticalScrollbar = scroll.horizontalScrollbar; scroll.horizontalScrollbar = null; scroll.horizontal = false; scroll.vertical = true;
        ((RectTransform)grid.transform).sizeDelta = new Vector2(100, 600);
        carousel = go.AddComponent<Carousel>();
        Set(carousel, "scrollRect", scroll); Set(carousel, "grid", grid);
        go.SetActive(true);
        carousel.Init(3, prefab, (item, i) => { });
        carousel.SetElementsCount(10);
        // The bar starts at the top, value 1.
        Assert.Equal(1f, scroll.verticalScrollbar.value, 3);
        scroll.content.anchoredPosition = new Vector2(0, 100);
        Engine.Step(0.1f);
        // Ten cells of 200 in a 200-high view give 1800 of travel, and 100 down is 1 - 100/1800 =
        // 17/18.
        Assert.Equal(17f / 18, scroll.verticalScrollbar.value, 3);
    }

    static Transform Demo<T>() where T : MonoBehaviour
    {
        var go = CarouselRig(out var scroll, out var grid, out var prefab);
        var carousel = go.AddComponent<Carousel>();
        Set(carousel, "scrollRect", scroll); Set(carousel, "grid", grid);
        // Each demo component gets the prefab through its private field before the object is
        // activated.
        Set(go.AddComponent<T>(), "prefab", prefab);
        go.SetActive(true);
        Engine.Step(0.1f);
        return scroll.content;
    }

    [Fact]
    public void CarouselTestDemoFillsTenNamedItems()
    {
        var content = Demo<CarouselTest>();
        // Only the first six items are in the content, each labelled with its index.
        Assert.Equal(Enumerable.Range(0, 6).Select(i => "Item(" + i + ")"), content.Cast<Transform>().Select(t => t.GetComponentInChildren<Text>().text));
    }

    [Fact]
    public void GarageCarouselFillsTheGarageCarousel()
    {
        var content = Demo<GarageCarousel>();
        // The garage carousel names its items by index instead of setting their labels.
        Assert.Equal(Enumerable.Range(0, 6).Select(i => "Item(" + i + ")"), content.Cast<Transform>().Select(t => t.name));
    }

    [Fact]
    public void DotScrollbarLightsTheDotForTheScrollValue()
    {
        var dots = new[] { UI<Image>("Dot0"), UI<Image>("Dot1"), UI<Image>("Dot2") };
        var scrollbar = Make<DotScrollbar>("Dots", "_dots", dots).GetComponent<Scrollbar>();
        // At the starting value 0 only the first dot is lit; 0.35 lights the middle one and 1 the
        // last.
        Assert.Equal("100", string.Concat(dots.Select(d => d.enabled ? 1 : 0)));
        scrollbar.value = 0.35f;
        Assert.Equal("010", string.Concat(dots.Select(d => d.enabled ? 1 : 0)));
        scrollbar.value = 1f;
        Assert.Equal("001", string.Concat(dots.Select(d => d.enabled ? 1 : 0)));
    }

    [Fact]
    public void UIGridScalerFitsCellsToTheParentWithinCustomLimits()
    {
        var panel = UI<RectTransform>("Panel");
        panel.sizeDelta = new Vector2(1000, 500);
        var grid = UI<GridLayoutGroup>("Grid", panel);
        grid.cellSize = new Vector2(200, 100); grid.spacing = new Vector2(10, 0);
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount; grid.constraintCount = 4;
        grid.padding = new RectOffset { left = 20, right = 20 };
        var scaler = grid.gameObject.AddComponent<UIGridScaler>();
        // Four columns in 1000 less 40 of padding and 3 × 10 of spacing give 930 / 4 = 232.5 wide,
        // and the 2:1 ratio gives 116.25 high.
        Assert.Equal(new Vector2(232.5f, 116.25f), grid.cellSize);

        Set(scaler, "_useCustomConstraints", true); Set(scaler, "_customColsConstraint", 4); Set(scaler, "_customRowsConstraint", 8);
        // Toggling enabled makes the scaler run again with the custom limits.
        scaler.enabled = false; scaler.enabled = true;
        // Eight rows in 500 leave 62.5 high, which at 2:1 is 125 wide, narrower than the column
        // fit, so it wins.
        Assert.Equal(new Vector2(125f, 62.5f), grid.cellSize);
    }

    [Fact]
    public void CircularSegmentedSliderLightsCeilProgressTimesCountSegments()
    {
        var container = UI<RectTransform>("Ring");
        // This leftover child is replaced, so the ring ends with exactly 12 segments.
        UI<Image>("old segment", container);
        var slider = Make<CircularSegmentedSlider>("Slider", "_segmentsContainer", container, "_totalSegments", 12, "_segmentImage", UI<Image>("Template"));
        // 0.3 × 12 = 3.6, rounded up to 4 lit segments.
        slider.CreateSlider(0.3f);
        var segments = container.Cast<Transform>().Select(t => t.GetComponent<Image>()).ToArray();
        Assert.Equal(12, segments.Length);
        Assert.Equal(4, segments.Count(s => s.color == Color.white));
        Assert.Equal(Color.white, segments[3].color);
        // Segments are 360 / 12 = 30 degrees apart, so the twelfth stands at 330.
        Assert.Equal(330f, segments[11].rectTransform.localEulerAngles.z, 2);
        Assert.Equal(new Vector2(-0.5f, 0.5f), segments[0].rectTransform.pivot);
    }

    [Fact]
    public void ProgressBarsMapComparisonAndClampedRangeValuesToFills()
    {
        var top = UI<Image>("Top"); var bottom = UI<Image>("Bottom"); var delta = UI<Text>("Delta");
        var bar = Make<ComparsionProgressBar>("Speed", "_icon", UI<Image>("Icon"), "_name", UI<Text>("Name"), "_currentValue", UI<Text>("Value"),
            "_deltaValue", delta, "_minimalNormalizedValue", 0.1f, "_topBar", top, "_bottonBar", bottom, "_positiveDeltaColor", Color.green, "_negativeDeltaColor", Color.red);
        bar.SetData(null, "Speed", 70, 50, 0, 100);
        // With a floor of 0.1, a value maps to 0.1 + 0.9 × value / 100: 50 gives 0.55 and 70 gives
        // 0.73, and the delta 50 - 70 shows in red.
        Assert.Equal((0.55f, 0.73f, "-20", Color.red, true), ((float)System.Math.Round(top.fillAmount, 3), (float)System.Math.Round(bottom.fillAmount, 3), delta.text, bottom.color, delta.enabled));
        bar.SetData(null, "Speed", 50, 50, 0, 100);
        // Equal values leave the bottom bar empty and hide the delta.
        Assert.Equal((0f, false), (bottom.fillAmount, delta.enabled));

        var range = Make<LimitedRangeProgressBar>("Range", "_bar", top, "_text", delta, "MaxValue", 10f, "MinRange", 0.2f, "MaxRange", 0.8f);
        range.Value = 15;
        // 15 over a maximum of 10 clamps to full, mapped into 0.2 to 0.8 as 0.8; the text keeps
        // the raw 15.
        Assert.Equal((0.8f, "15"), (top.fillAmount, delta.text));
    }

    [Fact]
    public void FakeTimerCountsDownAndRestartsAt60()
    {
        var text = UI<Text>("Timer");
        text.gameObject.SetActive(false);
        // _timeLeft is set while the object is inactive, so enabling it starts the count at 1.
        Set(text.gameObject.AddComponent<FakeTimer>(), "_timeLeft", 1);
        text.gameObject.SetActive(true);
        // Each 1 s step counts down by one, and past 0 the count wraps to 59.
        Assert.Equal("3:1", text.text);
        Engine.Step(1f);
        Assert.Equal("3:0", text.text);
        Engine.Step(1f);
        Assert.Equal("3:59", text.text);
    }

    [Fact]
    public void InputNavigatorKeysMoveTheFocusDown()
    {
        var form = UI<RectTransform>("Form");
        var name = UI<InputField>("Name", form);
        var mail = UI<InputField>("Mail", form);
        // Mail sits 150 below Name, so it is the next field down.
        mail.transform.localPosition = new Vector3(0, -150);
        var events = UI<EventSystem>("EventSystem");
        events.firstSelectedGameObject = name.gameObject;
        // Tab is the only navigation key.
        Make<InputNavigator>("Navigator", "NavigationKeys", new[] { KeyCode.Tab });
        events.SetSelectedGameObject(name.gameObject, null);
        name.ActivateInputField();

        Input.SetKey(KeyCode.Tab, true);
        Engine.Step(0.1f);
        // Tab selects Mail and moves input focus off Name onto it.
        Assert.Equal((mail.gameObject, true, false), (events.currentSelectedGameObject, mail.isFocused, name.isFocused));

        Input.SetKey(KeyCode.Tab, false);
        Engine.Step(0.1f);
        Input.SetKey(KeyCode.Tab, true);
        Engine.Step(0.1f);
        // With nothing below Mail, the next Tab press selects Name again.
        Assert.Equal(name.gameObject, events.currentSelectedGameObject);
    }

    [Fact]
    public void MagnifyingScrollEffectCachesTheScrollRectAndTheScreenCentre()
    {
        // At 1080 wide, the cached screen centre is 540.
        Screen.SetResolution(1080, 1920, true);
        var scroll = UI<ScrollRect>("Scroll");
        var effect = scroll.gameObject.AddComponent<MagnifyingScrollEffect>();
        Engine.Step(0.1f);
        object Field(string f) => typeof(MagnifyingScrollEffect).GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(effect);
        // The cached fields are private, so they are read by reflection.
        Assert.Equal((scroll, 540f), (Field("_scrollrect"), Field("_screenCenter")));
    }

    [Fact]
    public void IOSSubscriptionInfoShowsTheTermsPanelOnIOSWithTermsAndPrivacyLinks()
    {
        var content = UI<RectTransform>("Content");
        content.offsetMin = new Vector2(0, 50);
        Application.platform = RuntimePlatform.IPhonePlayer;
        // On the iPhone platform the panel stays shown and the content's left offset becomes
        // offsetIos, with its bottom kept at 50.
        var info = Make<iOSSubscriptionInfo>("Terms", "_content", content, "offsetIos", 200f, "offsetNormal", 20f);
        Engine.Step(0.1f);
        Assert.Equal((true, new Vector2(200, 50)), (info.gameObject.activeSelf, content.offsetMin));
        info.ToUClick();
        // Application.openedURL holds the last page opened: the terms of use from ToUClick, then
        // the privacy policy from PPClick.
        Assert.Equal("http://studio.example/terms-of-use/#Subscription", Application.openedURL);
        info.PPClick();
        Assert.Equal("http://studio.example/privacy-policy/", Application.openedURL);

        Application.platform = RuntimePlatform.Android;
        var other = Make<iOSSubscriptionInfo>("Terms", "_content", content, "offsetIos", 200f, "offsetNormal", 20f);
        Engine.Step(0.1f);
        // On other platforms the panel is hidden and the left offset becomes offsetNormal.
        Assert.Equal((false, new Vector2(20, 50)), (other.gameObject.activeSelf, content.offsetMin));
    }

    [Fact]
    public void RouletteSpinScrollsTheRarityStripToAChestTypeAndCallsBack()
    {
        var strip = UI<GridLayoutGroup>("Strip");
        foreach (var rarity in new[] { "common", "rare", "epic", "legendary" })
        {
            // Each rarity cell has a glow clip and a Glow image, which the roulette turns off when
            // it stops.
            UI<Animation>(rarity, strip).AddClip(new AnimationClip(), "roulette_glow");
            UI<Image>("Glow", strip.transform.Find(rarity));
        }
        var roulette = Make<Roulette>("Roulette", "grid", strip, "baseSpeed", 1000f, "chestRarities", new[] { "common", "rare", "epic", "legendary" });
        Engine.Step(0.1f);
        int done = 0;
        roulette.Spin(ChestType.Epic, () => done++);
        // Spin puts the epic cell first in the strip before it starts scrolling.
        Assert.Equal("epic", strip.transform.GetChild(0).name);
        // Up to 100 steps of 0.1 s are run until the callback fires.
        for (int i = 0; i < 100 && done == 0; i++) Engine.Step(0.1f);
        var cell = strip.transform.GetChild(1);
        // The callback fires once, and the cell where the strip stopped has its glow animation
        // disabled and its glow fully transparent.
        Assert.Equal((1, false, 0f), (done, cell.GetComponent<Animation>().enabled, cell.Find("Glow").GetComponent<Image>().color.a));
    }
}
