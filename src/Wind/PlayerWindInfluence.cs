/*
 * Turns the player's horizontal velocity into wind. Speed as a fraction of maxRunSpeed is shaped
 * by influenceCurve, scaled to maxInfluence and signed by the direction of travel.
 */
using UnityEngine;

namespace Wind
{
    public class PlayerWindInfluence : MonoBehaviour, IWindInfluence
    {
        [SerializeField]
        private PlayerMovementController playerMovementController;

        [SerializeField]
        private float maxInfluence = 5;
        
        [SerializeField]
        private AnimationCurve influenceCurve;
        
        private void Awake()
        {
        }

        public float GetInfluence()
        {
            // Mathf.Sign returns 1 for zero, so a player standing still pushes rightward by
            // whatever the curve gives at 0.
            float dir = Mathf.Sign(playerMovementController.currentVelocity.x);
            float dirInfluence = Mathf.Abs(playerMovementController.currentVelocity.x) / playerMovementController.maxRunSpeed;
            return influenceCurve.Evaluate(dirInfluence) * maxInfluence * dir;
        }
    }
}
