/*
 * Plain helper that decides whether the tagged player is detectable. The player must be within
 * range, with no obstacle between the aim point and the player, and, if a max angle is set, within
 * that angle of the owner's facing. Each DetectPlayer call caches the direction and the state, and
 * raises OnPlayerDetectedChange only when the state changes.
 */
using UnityEngine;


public class PlayerDetector
{
    private float _detectionDistance;
    private string _playerTag;
    private GameObject _ownerGO;
    private LayerMask _obstaclesLayerMask;
    private Transform _aimPoint;
    private float? _aimMaxAngle;
    public readonly GameObject Player;
    private Vector2 _direction;
    private bool _playerDetected;

    public event System.Action<bool> OnPlayerDetectedChange;
    public float Distance => Vector3.Distance(Player.transform.position, _ownerGO.transform.position);
    public Vector3 DistanceVector => Player.transform.position - _ownerGO.transform.position;
    public Vector2 Direction => _direction;
    public bool PlayerDetected => _playerDetected;

    public PlayerDetector(string playerTag, float detectionDistance, GameObject ownerGO, LayerMask obstaclesLayerMask,
        Transform aimPoint = null, float? aimMaxAngle = null)
    {
        _playerTag = playerTag;
        _detectionDistance = detectionDistance;
        _ownerGO = ownerGO;
        _obstaclesLayerMask = obstaclesLayerMask;
        _aimPoint = aimPoint ?? _ownerGO.transform;
        _aimMaxAngle = aimMaxAngle;
        // The player is looked up only here; Player is readonly, so a player that appears later is
        // never found.
        Player = GameObject.FindWithTag(_playerTag);
        if (Player == null)
        {
            Debug.Log(_ownerGO.name + ": Player not found");
        }
    }

    public void SetDetectionDistance(float detectionDistance)
    {
        _detectionDistance = detectionDistance;
    }
    public void SetAimPoint(Transform aimPoint)
    {
        _aimPoint = aimPoint;
    }
    public void SetAimMaxAngle(float? aimMaxAngle)
    {
        _aimMaxAngle = aimMaxAngle;
    }

    public bool DetectPlayer()
    {
        // Distance is measured in 3D from the owner, while the line-of-sight ray starts at the aim
        // point.
        var detected = Player != null && Distance <= _detectionDistance;
        if (detected)
        {
            detected = TryAim(_aimPoint.position, Player.transform.position, out _direction);
        }
        // The event fires only on transitions, so listeners get one call per entry or exit.
        if (detected != _playerDetected)
        {
            Debug.Log(_ownerGO.name + ": Player is now " + (detected ? "" : "not ") + "in detection range");
            OnPlayerDetectedChange.Invoke(detected);
        }
        _playerDetected = detected;
        return detected;
    }

    protected bool TryAim(Vector2 source, Vector2 target, out Vector2 direction)
    {
        var sourceToTarget = target - source;
        var distance = sourceToTarget.magnitude;
        // Unit vector toward the target; the ray below is cut at that distance, so objects behind
        // the player are ignored.
        direction = sourceToTarget / distance;
        var hit = Physics2D.Raycast(source, direction, distance, _obstaclesLayerMask);
        if (!hit)
        {
            if (_aimMaxAngle != null)
            {
                // If the direction had to be clamped to the max angle, the player is outside the
                // cone and counts as undetected.
                direction = Utils.ClampDirectionByAngle(direction, _ownerGO.transform.right, (float)_aimMaxAngle, out var clamped);
                return !clamped;
            }
            return true;
        }
        return false;
    }
}
