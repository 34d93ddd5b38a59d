/*
 * Base class for menu screens that show and hide by toggling their GameObject and that manage UI
 * focus. Each frame, Update polls UIManager's cancel and navigate actions. Cancel clicks the
 * subclass's CancelButton. Navigate focuses the first Selectable child when nothing is selected.
 * Mouse movement or a left click calls a hook that clears the selection by default, so focus
 * returns on the next navigate press.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public abstract class AView : MonoBehaviour
{
    protected abstract Button CancelButton { get; }
    
    public abstract void Initialize();

    protected virtual void UpdateSelectedGameObjectOnMouseMovement()
    {
        EventSystem.current.SetSelectedGameObject(null);
    }

    public virtual void DoHide()
    {
        gameObject.SetActive(false);
    }

    public virtual void DoShow(object args = null)
    {
        gameObject.SetActive(true);
        UpdateCurrentlySelectedGameObject();
    }

    public virtual void Update()
    {
        if (UIManager.Instance.UICancelAction.action.WasPressedThisFrame())
        {
            OnCancel();
        }

        if (UIManager.Instance.UINavigateAction.action.WasPressedThisFrame())
        {
            OnNavigation();
        }

        if (Mouse.current != null && (Mouse.current.delta.ReadValue() != Vector2.zero ||
            Mouse.current.leftButton.wasPressedThisFrame))
        {
            UpdateSelectedGameObjectOnMouseMovement();
        }
    }

    private void UpdateCurrentlySelectedGameObject()
    {
        var toFocus = gameObject.GetComponentInChildren<Selectable>();

        if (toFocus != null)
        {
            // Clearing first stops the EventSystem from skipping the call when this object was
            // already selected, so the select state is applied again.
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(toFocus.gameObject);
        }
    }

    public void OnCancel()
    {
        // A view whose CancelButton is null ignores cancel presses.
        CancelButton?.onClick.Invoke();
    }

    public void OnNavigation()
    {
        if (EventSystem.current.currentSelectedGameObject == null)
            UpdateCurrentlySelectedGameObject();
    }
}
