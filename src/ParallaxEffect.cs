/*
 * Moves this object with the main camera by a fraction of the camera's offset from the object's
 * start position, on each axis that is not ignored. The camera reference is static, shared by all
 * instances, and looked up again whenever it is missing.
 */
using UnityEngine;

public class ParallaxEffect : MonoBehaviour
{
    [SerializeField] private bool ignoreX;
    [SerializeField] private bool ignoreY;
    [SerializeField] private float parallaxAmount = 1f;

    private static GameObject _targetCamera;
    private Vector2 _startPos;

    private void Awake()
    {
        _startPos = transform.position;
    }

    private void Start()
    {
        // Track this once.
        if (_targetCamera == null && Camera.main)
        {
            _targetCamera = Camera.main.gameObject;
        }
    }

    public void Update()
    {
        if (!_targetCamera)
        {
            var mainCamera = Camera.main;
            if (mainCamera) _targetCamera = mainCamera.gameObject;
        }

        if (!_targetCamera) return;

        var parallax = CalculateParallax(_targetCamera.transform.position);
        ApplyParallax(parallax);
    }

    private Vector2 CalculateParallax(Vector3 target)
    {
        // For example, with parallaxAmount 0.5, start x 10 and camera x 20, the offset is 5 and x
        // becomes 15. An amount of 1 follows the camera exactly.
        float diffX = (target.x - _startPos.x) * (ignoreX ? 0 : parallaxAmount);
        float diffY = (target.y - _startPos.y) * (ignoreY ? 0 : parallaxAmount);
        return new Vector2(diffX, diffY);
    }

    private void ApplyParallax(Vector2 parallax)
    {
        transform.position = new Vector3(_startPos.x + parallax.x, _startPos.y + parallax.y, transform.position.z);
    }
}
