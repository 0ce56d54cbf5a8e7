/*
 * Each test builds a scene from one of the launcher's UI behaviours, fills its fields directly,
 * activates the root and advances simulated frames, then checks what the behaviour shows.
 */
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The small UI behaviours, each in a scene of its own.
public class ScriptTests : SceneTest
{
    [Fact]
    public void TipsRotatorShowsTheNextTipAfterItsTimeUntilStopped()
    {
        GameObject box = Add("Tips");
        var tips = box.AddComponent<TipsRotator>();
        tips.canvasGroup = box.AddComponent<CanvasGroup>();
        tips.tipsText = Label("Tip", box);
        tips.tips = new[] { "first", "second" };
        tips.tipDuration = 1f;
        tips.fadeDuration = 0.25f;
        root.SetActive(true);

        // After 2 frames the first tip is in the middle of its 0.25 s fade and still rising from
        // below its rest position, so alpha is between the ends and y is negative.
        Frames(0.1f);
        Assert.Equal("first", tips.tipsText.text);
        Assert.InRange(tips.canvasGroup.alpha, 0.1f, 0.9f);
        Assert.True(tips.tipsText.rectTransform.anchoredPosition.y < 0);
        // At 0.8 s of a 1 s tip the text is unchanged. Another 0.5 s, to 1.3 s, passes the tip's
        // time and its fade, so the second tip is in.
        Frames(0.7f);
        Assert.Equal("first", tips.tipsText.text);
        Frames(0.5f);
        Assert.Equal("second", tips.tipsText.text);

        // 2 s is longer than a whole tip cycle, so the unchanged text shows that rotation has
        // stopped.
        tips.StopTips();
        Frames(2f);
        Assert.Equal("second", tips.tipsText.text);
    }

    [Fact]
    public void TooltipShowsItsTextAboveTheTriggerThenHides()
    {
        GameObject panel = Add("Tooltip");
        var tooltip = Add("TooltipController").AddComponent<TooltipController>();
        tooltip.canvasGroup = panel.AddComponent<CanvasGroup>();
        tooltip.tooltipTextField = Label("Text", panel);
        tooltip.rectTransform = (RectTransform)panel.transform;
        GameObject trigger = Add("Earn");
        trigger.AddComponent<TooltipTrigger>().tooltipText = "Earn credits";
        trigger.transform.position = new Vector3(100, 20, 0);
        root.SetActive(true);
        // The test leaves the panel active, so the controller must have hidden it when it woke.
        Assert.False(panel.activeSelf);

        Player.PointerEnter(trigger);
        Frames(0.3f);
        Assert.True(panel.activeInHierarchy);
        Assert.Equal("Earn credits", tooltip.tooltipTextField.text);
        // The expected 70 is the trigger's y of 20 plus 50.
        Assert.Equal(70f, panel.transform.position.y);
        Assert.Equal(1f, tooltip.canvasGroup.alpha);

        Player.PointerExit(trigger);
        Frames(0.3f);
        Assert.False(panel.activeSelf);
    }

    [Fact]
    public void ScrollbarIsHiddenUntilThePointerIsOverTheList()
    {
        GameObject list = Add("List");
        list.AddComponent<ScrollRect>();
        var hover = list.AddComponent<ShowScrollbarOnHover>();
        hover.verticalScrollbar = Add("Scrollbar", list).AddComponent<Scrollbar>();
        root.SetActive(true);
        // The test adds no CanvasGroup to the scrollbar, so this one comes from
        // ShowScrollbarOnHover when the root wakes it.
        var group = hover.verticalScrollbar.GetComponent<CanvasGroup>();
        Assert.Equal(0f, group.alpha);
        Assert.False(group.interactable || group.blocksRaycasts);

        Player.PointerEnter(list);
        // Interaction is switched on as soon as the pointer enters, before any frame runs the
        // fade.
        Assert.True(group.interactable);
        Frames(0.4f);
        Assert.Equal(1f, group.alpha);

        // On exit the scrollbar stays interactable while it fades: it is still on 0.1 s later and
        // off by 0.4 s, when alpha is back at 0.
        Player.PointerExit(list);
        Frames(0.1f);
        Assert.True(group.interactable);
        Frames(0.3f);
        Assert.Equal(0f, group.alpha);
        Assert.False(group.interactable);
    }

    [Fact]
    public void SpinnerTurnsBySpeedTimesTime()
    {
        var spinner = Add("Spinner").AddComponent<LoadingSpinnerRotator>();
        spinner.rotationSpeed = 90f;
        root.SetActive(true);
        // 4 frames of 0.25 s at 90 degrees per second add up to 90, compared to 3 decimals.
        Frames(1f, 0.25f);
        Assert.Equal(90f, spinner.transform.eulerAngles.z, 3);
    }

    [Fact]
    public void DropdownSampleShowsTheValuesOrTheError()
    {
        var sample = Add("Sample").AddComponent<DropdownSample>();
        TMP_Text text = Label("Text");
        var plain = Add("Plain").AddComponent<TMP_Dropdown>();
        var withPlaceholder = Add("WithPlaceholder").AddComponent<TMP_Dropdown>();
        // These three fields are not public, so they are set by reflection.
        foreach (var (field, value) in new (string, object)[] { ("text", text), ("dropdownWithoutPlaceholder", plain), ("dropdownWithPlaceholder", withPlaceholder) })
            typeof(DropdownSample).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sample, value);

        // A value of -1 on the dropdown with a placeholder means nothing is selected, which gives
        // the error text.
        withPlaceholder.value = -1;
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", text.text);

        plain.value = 2;
        withPlaceholder.value = 0;
        sample.OnButtonClick();
        Assert.Equal("Selected values:\n2 - 0", text.text);
    }

    [Fact]
    public void DispatcherRunsAnActionFromAnotherThreadOnTheNextFrame()
    {
        // Joining the sender before any frame shows that Enqueue alone does not run the action.
        // The next frame runs it on the test's own thread.
        UnityMainThreadDispatcher dispatcher = UnityMainThreadDispatcher.Instance();
        int ranOn = 0;
        var sender = new Thread(() => dispatcher.Enqueue(() => ranOn = Thread.CurrentThread.ManagedThreadId));
        sender.Start();
        sender.Join();
        Assert.Equal(0, ranOn);

        Player.Step(0.01f);
        Assert.Equal(Thread.CurrentThread.ManagedThreadId, ranOn);
    }
}
