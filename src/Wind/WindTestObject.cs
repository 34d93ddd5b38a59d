/*
 * A test mover that goes back and forth between its start position and a destination Transform at
 * speed units per second. It also acts as a wind source whose push is windInfluence, signed by the
 * x direction it is heading. The start is fixed in Awake, while the destination Transform is read
 * again at each turnaround.
 */
using UnityEngine;

namespace Wind
{
    public class WindTestObject : MonoBehaviour, IWindInfluence
    {
        [SerializeField]
        private float speed = 3;

        [Header("Movement")]
        [SerializeField] 
        private Transform destination;
        
        [Header("Wind")]
        [SerializeField]
        [Range(0, 5)]
        private float windInfluence = 3;

        private Vector3? _startPosition = null;
        private Vector3? _currentDestination = null;

        private void Awake()
        {
            _startPosition = transform.position;
            _currentDestination = destination.position;
        }

        private void Update()
        {
            if (_currentDestination.HasValue)
            {
                transform.position = Vector3.MoveTowards(transform.position, _currentDestination.Value, speed * Time.deltaTime);
                // MoveTowards lands exactly on the target once it is within one step, so this
                // comparison is reached.
                if (transform.position == _currentDestination)
                {
                    // Turnaround: when heading to the start, switch to the destination's current
                    // position; otherwise head back to the start.
                    _currentDestination = _currentDestination == _startPosition ? destination.position : _startPosition;
                }
            }
        }

        public float GetInfluence()
        {
            if (_currentDestination.HasValue == false)
            {
                return 0;
            }

            // Mathf.Sign gives 1 when the x difference is 0, so vertical travel counts as a
            // rightward push.
            return windInfluence *  Mathf.Sign(_currentDestination.Value.x - transform.position.x);
        }

        private void OnDrawGizmos()
        {

            if (destination)
            {
                Gizmos.color = Color.green;
                // Before Awake, in edit mode, _startPosition is null, so the gizmo line starts
                // from the object's current position.
                Gizmos.DrawLine(_startPosition ?? transform.position, destination.position);
            }
        }
    }
}
