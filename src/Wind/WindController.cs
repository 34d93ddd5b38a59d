/*
 * Holds a swaying sprite's wind velocity and feeds it to the _ExternalInfluence property of the
 * sprite's material. AddInfluence accumulates pushes and registers with WindManager. WindManager
 * then calls WindUpdate every frame, which brakes the velocity toward zero, clamps it to plus or
 * minus 6 and writes it to the shader only while the sprite is visible. Once the velocity reaches
 * zero, the controller writes 0 and unregisters, so idle controllers do no per-frame work.
 */
using UnityEngine;

namespace Wind
{
    public class WindController : MonoBehaviour
    {
        private const float MaxAllowedVelocity = 6;
        [SerializeField]
        [Range(0, 1)]
        private float externalInfluenceStrength = 1;
        
        [Header("Braking")]
        [SerializeField]
        private float constantBrakingForce = .025f;
        [SerializeField]
        private float brakingForce = 2;
        [SerializeField]
        [DisplayOnly]
        private float brakingRandomness;
        [SerializeField]
        private AnimationCurve brakingCurve = AnimationCurve.EaseInOut(0, .1f, 1, 1);
        [SerializeField]
        [Tooltip("Adds random amount to braking force to make Wind Controllers look less similar")]
        private float maxBrakingRandomness = .2f;
        
        [Space (8)]
        [Header("Debug")]
        [SerializeField]
        private Canvas debugCanvas;
        
        /// <summary>
        /// Records whether this controller is in WindManager's list, so repeated register and
        /// unregister calls from this side do nothing.
        /// </summary>
        private bool _registeredUpdate;
        private readonly int _externalInfluenceId = Shader.PropertyToID("_ExternalInfluence");
            
        private Material _material;
        
        [DisplayOnly]
        [SerializeField]
        private float _currentVelocity;
        
        [DisplayOnly]
        [SerializeField]
        private bool _isVisible;

        private void RegisterUpdate()
        {
            if (_registeredUpdate)
            {
                return;
            }
            
            if (WindManager.Instance)
            {
                WindManager.Instance.RegisterUpdate(this);
                _registeredUpdate = true;
            }
            else
            {
                Debug.LogError("WindManager not found");
            }
        }

        private void UnregisterUpdate()
        {
            if (!_registeredUpdate)
            {
                return;
            }
            
            if (WindManager.Instance)
            {
                WindManager.Instance.UnregisterUpdate(this);
                _registeredUpdate = false;
            }
            else
            {
                Debug.LogError("WindManager not found");
            }
        }

        private void SetInfluence(float velocity)
        {
            velocity *= externalInfluenceStrength;
            // SetInfluence is called with _currentVelocity, so this branch runs once braking lands
            // on zero. The zero write happens even off screen, so the sprite is not left bent.
            if (_currentVelocity == 0 && velocity == 0)
            {
                _material.SetFloat(_externalInfluenceId, 0);
                UnregisterUpdate();
            }
            else if (_isVisible)
            {
                _material.SetFloat(_externalInfluenceId, velocity);
            }
        }

        public void AddInfluence(float velocity)
        {
            if (velocity == 0)
            {
                return;
            }

            // Treats the value as a rate: a push of 3 over a 0.02 s step adds 0.06.
            _currentVelocity += velocity * Time.deltaTime;
            RegisterUpdate();
        }

        public void WindUpdate()
        {
            // Example: a speed of 3 gives a curve input of 0.5. The default EaseInOut curve rises
            // from 0.1 at 0 to 1 at 1, so faster wind brakes harder.
            float normalizedVelocity = Mathf.Abs(_currentVelocity) / MaxAllowedVelocity;
            float calculatedBrakingCurve = brakingCurve.Evaluate(normalizedVelocity);
            float brakingAmnt = (constantBrakingForce + (brakingForce + brakingRandomness) * calculatedBrakingCurve) * Time.deltaTime;

            _currentVelocity = Mathf.MoveTowards(_currentVelocity, 0, brakingAmnt);
            // The clamp comes after braking, so a large accumulated push is only capped at the
            // next WindUpdate.
            _currentVelocity = Mathf.Clamp(_currentVelocity, -MaxAllowedVelocity, MaxAllowedVelocity);
            SetInfluence(_currentVelocity);
        }

        private void Awake()
        {
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            _material = spriteRenderer.material;
            
            // Chosen once per instance, between 0 and maxBrakingRandomness, and kept for the
            // object's lifetime.
            brakingRandomness = Random.Range(0, maxBrakingRandomness);
            
            if (debugCanvas != null)
            {
                // The debug canvas is destroyed as soon as the object wakes.
                Destroy(debugCanvas.gameObject);
            }
        }

        /// <summary>
        /// Visibility only gates the material writes in SetInfluence.
        /// </summary>
        private void OnBecameVisible()
        {
            _isVisible = true;
        }

        private void OnBecameInvisible()
        {
            _isVisible = false;
        }
    }
}
