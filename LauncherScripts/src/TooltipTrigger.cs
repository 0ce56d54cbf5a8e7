/*
 * Forwards pointer enter and exit on this UI element to the shared tooltip controller, placing the
 * tooltip at this object's position; nothing happens when no controller exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string tooltipText;

    private Coroutine fadeCoroutine;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (TooltipController.Instance != null)
            TooltipController.Instance.ShowTooltip(tooltipText, transform.position);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (TooltipController.Instance != null)
            TooltipController.Instance.HideTooltip();
    }
}
