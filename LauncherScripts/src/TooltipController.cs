/*
 * Shared tooltip that other components reach through the static Instance, which is set by
 * whichever controller woke last. Showing and hiding both run one fade coroutine starting from the
 * current alpha, and hiding deactivates the tooltip object once alpha reaches 0.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class TooltipController : MonoBehaviour
{
    public static TooltipController Instance;

    public CanvasGroup canvasGroup;
    public TMP_Text tooltipTextField;
    public RectTransform rectTransform;

    private Coroutine fadeCoroutine;

    void Awake()
    {
        Instance = this;
        canvasGroup.alpha = 0f;
        canvasGroup.gameObject.SetActive(false);
    }

    public void ShowTooltip(string text, Vector3 position)
    {
        tooltipTextField.text = text;
        rectTransform.position = position + new Vector3(0, 50f, 0); // offset

        // Stopping the pending fade keeps a hide from finishing later and deactivating the tooltip
        // just shown; for example, a hide stopped at alpha 0.6 becomes a fade from 0.6 to 1.
        if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
        canvasGroup.gameObject.SetActive(true);
        fadeCoroutine = StartCoroutine(Fade(canvasGroup.alpha, 1f, 0.25f));
    }

    public void HideTooltip()
    {
        if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
        fadeCoroutine = StartCoroutine(Fade(canvasGroup.alpha, 0f, 0.25f, true));
    }

    IEnumerator Fade(float from, float to, float duration, bool deactivateAfter = false)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(from, to, elapsed / duration);
            yield return null;
        }
        canvasGroup.alpha = to;

        if (deactivateAfter && to <= 0f)
        {
            canvasGroup.gameObject.SetActive(false);
        }
    }
}
