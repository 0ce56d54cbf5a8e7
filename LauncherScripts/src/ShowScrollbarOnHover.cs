/*
 * Hides a ScrollRect's vertical scrollbar until the pointer is over the list, fading it in on
 * enter and out on exit. Awake gives the scrollbar a CanvasGroup and starts it invisible and
 * unclickable. Both pointer handlers go through FadeTo, which stops any running fade first so only
 * one coroutine drives the alpha at a time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ShowScrollbarOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Scrollbar verticalScrollbar;
    public float fadeDuration = 0.3f;

    private CanvasGroup canvasGroup;
    private Coroutine fadeCoroutine;

    void Awake()
    {
        if (verticalScrollbar == null) return;

        canvasGroup = verticalScrollbar.GetComponent<CanvasGroup>();
        if (canvasGroup == null) canvasGroup = verticalScrollbar.gameObject.AddComponent<CanvasGroup>();

        canvasGroup.alpha = 0f;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        FadeTo(1f);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        FadeTo(0f);
    }

    void FadeTo(float targetAlpha)
    {
        if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
        fadeCoroutine = StartCoroutine(FadeCoroutine(targetAlpha));
    }

    System.Collections.IEnumerator FadeCoroutine(float targetAlpha)
    {
        // Starting from the current alpha lets a reversed fade pick up where the last one stopped.
        // For example, an exit at alpha 0.6 with fadeDuration 0.3 lerps from 0.6 to 0 over the
        // full 0.3 seconds.
        float startAlpha = canvasGroup.alpha;
        float timer = 0f;

        // Clicks are enabled before the fade-in begins, so the bar responds while it is still
        // appearing.
        if (targetAlpha > 0f)
        {
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }

        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, timer / fadeDuration);
            yield return null;
        }

        // With fadeDuration at or below zero the loop never runs and the alpha snaps straight to
        // the target. Clicks are switched off only after the bar is fully invisible.
        canvasGroup.alpha = targetAlpha;

        if (targetAlpha == 0f)
        {
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }
    }
}
