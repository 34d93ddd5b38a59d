/*
 * Passes wind from anything overlapping this trigger to the WindController on the same object. On
 * each 2D trigger enter and stay, it reads the other collider's IWindInfluence and adds its value.
 * Because AddInfluence scales by deltaTime, the stay callbacks build up the push over the length
 * of the contact.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Wind
{
    [RequireComponent(typeof(WindController))]
    public class WindTrigger : MonoBehaviour
    {
        
        private WindController _windController;

        public void Awake()
        {
            _windController = GetComponent<WindController>();
        }

        [CanBeNull]
        private static IWindInfluence GetWindInfluenceFromCollision(Collider2D collision)
        {
            // Returns null for colliders without an IWindInfluence component, and both callbacks
            // skip those.
            return collision.gameObject ? collision.GetComponent<IWindInfluence>() : null;
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            IWindInfluence influence = GetWindInfluenceFromCollision(collision);
            if (influence == null)
            {
                return;
            }
            
            _windController.AddInfluence(influence.GetInfluence());
        }
        
        private void OnTriggerStay2D(Collider2D collision)
        {
            IWindInfluence influence = GetWindInfluenceFromCollision(collision);
            if (influence == null)
            {
                return;
            }
            
            _windController.AddInfluence(influence.GetInfluence());
        }
    }
}
