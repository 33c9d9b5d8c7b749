/*
 * Shows this element's tooltipText through the shared TooltipManager while the pointer is over it,
 * and hides it when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TooltipTriggerUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [TextArea]
    public string tooltipText;

    public void OnPointerEnter(PointerEventData e)
    {
        TooltipManager.Instance.Show(tooltipText);
    }

    public void OnPointerExit(PointerEventData e)
    {
        TooltipManager.Instance.Hide();
    }
}
