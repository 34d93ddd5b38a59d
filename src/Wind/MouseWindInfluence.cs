/*
 * Moves its object to the mouse's world position every frame and reports the mouse's horizontal
 * movement as wind. GetInfluence scales the x change between the last two Updates by
 * influenceScale, so with the default of 30 a move of 0.1 units gives 3.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Wind
{
    public class MouseWindInfluence : MonoBehaviour, IWindInfluence
    {
        [SerializeField]
        private float influenceScale = 30;

        private Vector2 _mousePosition;
        private Vector2 _previousMousePosition;

        private void Start()
        {
            Camera cam = Camera.main;
            // Falls back to the origin when there is no main camera or mouse at start, so a camera
            // or mouse that appears later produces one large first delta.
            _mousePosition = cam && Mouse.current != null
                ? cam.ScreenToWorldPoint(Mouse.current.position.ReadValue()) 
                : Vector3.zero;
            _previousMousePosition = _mousePosition;
        }

        private void Update()
        {
            _previousMousePosition = _mousePosition;
            Camera cam = Camera.main;
            // Without a main camera or a mouse the last known position is kept, so the influence
            // drops to zero rather than jumping.
            if (cam && Mouse.current != null)
            {
                _mousePosition = cam.ScreenToWorldPoint(Mouse.current.position.ReadValue());
            }

            transform.position = _mousePosition;
        }

        public float GetInfluence()
        {
            // The delta is per frame, not per second, so the result depends on the frame rate.
            return (_mousePosition.x - _previousMousePosition.x) * influenceScale;
        }
    }
}
