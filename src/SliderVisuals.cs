/*
 * Switches a slider between its normal and highlighted looks by fading the background and handle
 * colors over 0.25 s and swapping the handle sprite and scale. Pointer enter and exit reuse
 * OnSelect and OnDeselect, so hovering looks the same as keyboard selection, and OnEnable resets
 * to the normal look.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Help class to update the normal and selected visuals of a slider.
/// No need to attach onEvent for navigation update.
/// </summary>
public class SliderVisuals : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
{
    [Header("References")]
    [SerializeField] private Image background;
    [SerializeField] private Image handle;
    
    [Header("Colors")]
    [SerializeField] private Color normalBackgroundColor;
    [SerializeField] private Color normalHandleColor;
    [SerializeField] private Color selectedColor;
    
    [Header("Sprites")]
    [SerializeField] private Sprite normalHandle;
    [SerializeField] private Sprite selectedHandle;

    [Header("Sizes")]
    [SerializeField] private float normalHandleScale;
    [SerializeField] private float selectedHandleScale;

    public void OnEnable()
    {
        OnDeselect(null);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        OnSelect(null);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnDeselect(null);
    }

    public void OnSelect(BaseEventData eventData)
    {

        // The fade uses unscaled time, so it still runs when Time.timeScale is zero, and it fades
        // alpha along with the color.
        background.CrossFadeColor(selectedColor, 0.25f, true, true);
        handle.sprite = selectedHandle;
        handle.CrossFadeColor(selectedColor, 0.25f, true, true);
        // The scale is uniform on all axes, so 1.2 makes the handle 20% larger in both width and
        // height.
        handle.rectTransform.localScale = selectedHandleScale * Vector3.one;
    }

    public void OnDeselect(BaseEventData eventData)
    {
        background.CrossFadeColor(normalBackgroundColor, 0.25f, true, true);
        handle.sprite = normalHandle;
        handle.CrossFadeColor(normalHandleColor, 0.25f, true, true);
        handle.rectTransform.localScale = normalHandleScale * Vector3.one;
    }
}
