// A plain stand-in for Unity 6's Transform and RectTransform: a hierarchy with local position,
// rotation and scale, and world values composed through the parents.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parent;
        internal List<Transform> children = new();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = new Vector3(1f, 1f, 1f);

        public Vector3 localPosition
        {
            get => _localPosition;
            set => _localPosition = value;
        }

        public Quaternion localRotation
        {
            get => _localRotation;
            set => _localRotation = value;
        }

        public Vector3 localScale
        {
            get => _localScale;
            set => _localScale = value;
        }

        public int childCount => children.Count;

        public Vector3 position
        {
            get => parent == null ? _localPosition : parent.TransformPoint(_localPosition);
            set => _localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? _localRotation : Quaternion.Mul(parent.rotation, _localRotation);
            set => _localRotation = parent == null ? value : Quaternion.Mul(Quaternion.Inverse(parent.rotation), value);
        }

        public Vector3 right
        {
            get => rotation * new Vector3(1f, 0f, 0f);
            // Only value.x and value.y count here, so the result is always a turn about z; Unity
            // sets the rotation from right to value in full 3D.
            set => rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(value.y, value.x) * Mathf.Rad2Deg);
        }

        internal Vector3 TransformPoint(Vector3 point)
        {
            var local = _localPosition + _localRotation * Vector3.Scale(_localScale, point);
            return parent == null ? local : parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var p = parent == null ? position : parent.InverseTransformPoint(position);
            var unrotated = Quaternion.Inverse(_localRotation) * (p - _localPosition);
            return new Vector3(unrotated.x / _localScale.x, unrotated.y / _localScale.y, unrotated.z / _localScale.z);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            _localRotation = Quaternion.Mul(_localRotation, Quaternion.Euler(xAngle, yAngle, zAngle));
        }

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
        {
            _localPosition = localPosition;
            _localRotation = localRotation;
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var worldPosition = position;
            var worldRotation = rotation;
            if (this.parent != null) this.parent.children.Remove(this);
            else Engine.roots.Remove(gameObject);
            this.parent = parent;
            if (parent != null) parent.children.Add(this);
            else if (!gameObject.isPrefab) Engine.roots.Add(gameObject);
            // Only position and rotation are kept here; Unity also adjusts localScale so that the
            // world scale stays the same.
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();
    }

    public class RectTransform : Transform
    {
    }
}
