/*
 * Cycles tip strings on a text element in one endless coroutine started on enable. Each tip fades
 * in while sliding up into place, holds, then fades out while sliding down before the next one
 * replaces it. originalPos is the rest position that every slide is measured from.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class TipsRotator : MonoBehaviour
{
    [Header("UI")]
    public TMP_Text tipsText;
    public CanvasGroup canvasGroup;

    [Header("Tips Settings")]
    [TextArea(2, 5)]
    public string[] tips;

    public float tipDuration = 5f;
    public float fadeDuration = 0.5f;
    public float moveDistance = 30f;

    private int currentTipIndex = 0;
    private bool tipsRunning = false;
    private Vector2 originalPos;

    void OnEnable()
    {
        if (tips == null || tips.Length == 0 || tipsText == null || canvasGroup == null)
            return;

        // Reset state
        StopAllCoroutines(); // Clear any running coroutines
        tipsRunning = false;
        // The rest position is captured on every enable, and OnDisable puts the text back first,
        // so an interrupted slide isn't taken as the new rest position.
        originalPos = tipsText.rectTransform.anchoredPosition;

        canvasGroup.alpha = 0f;
        currentTipIndex = 0;
        tipsText.text = tips[currentTipIndex];

        tipsRunning = true;
        StartCoroutine(RotateTips());
    }

    private IEnumerator RotateTips()
    {
        while (true)
        {
            tipsText.rectTransform.anchoredPosition = originalPos;

            // Fade in moving up
            yield return StartCoroutine(FadeAndMove(0f, 1f, moveDistance, true));

            // The hold time excludes both fades, so with the defaults 5 and 0.5 the tip sits for 4
            // s and a full cycle lasts about 5 s.
            yield return new WaitForSeconds(tipDuration - fadeDuration * 2);

            // Fade out moving down
            yield return StartCoroutine(FadeAndMove(1f, 0f, moveDistance, false));

            // Move to next tip
            currentTipIndex = (currentTipIndex + 1) % tips.Length;
            tipsText.text = tips[currentTipIndex];
        }
    }

    private IEnumerator FadeAndMove(float startAlpha, float endAlpha, float moveAmount, bool movingUp)
    {
        float t = 0f;
        // A fade-in runs from moveDistance below to the rest position, and a fade-out runs from
        // rest to moveDistance below (30 units with the defaults).
        Vector2 startPos = movingUp ? originalPos + Vector2.down * moveAmount : originalPos;
        Vector2 endPos = movingUp ? originalPos : originalPos + Vector2.down * moveAmount;

        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            float alpha = Mathf.Lerp(startAlpha, endAlpha, t / fadeDuration);
            canvasGroup.alpha = alpha;

            tipsText.rectTransform.anchoredPosition = Vector2.Lerp(startPos, endPos, t / fadeDuration);

            yield return null;
        }

        canvasGroup.alpha = endAlpha;
        // The text snaps back to rest at the end of either fade; after a fade-out the jump happens
        // at CanvasGroup alpha 0.
        tipsText.rectTransform.anchoredPosition = originalPos;
    }

    void OnDisable()
    {
        if (tipsRunning) tipsText.rectTransform.anchoredPosition = originalPos;
    }

    public void StopTips()
    {
        StopAllCoroutines();
        tipsRunning = false;
    }
}
