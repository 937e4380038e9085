/*
 * Creates and removes one prefab instance with a fixed position, facing direction and local scale.
 * The constructor captures these values, CreateObject spawns the instance under a parent, and
 * Destroy removes it.
 */
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    public class PitchAdditionalObject
    {
        private readonly GameObject _prefab;
        private readonly Vector3 _position;
        private readonly Vector3 _forwardDirection;
        private readonly Vector3 _localScale;

        private GameObject gameObject;

        public PitchAdditionalObject(
            GameObject prefab,
            Vector3 position,
            Vector3 forwardDirection,
            Vector3 localScale)
        {
            _prefab = prefab;
            _position = position;
            _forwardDirection = forwardDirection;
            _localScale = localScale;
        }

        public void CreateObject(Transform parent)
        {
            // With a null prefab CreateObject does nothing, and Destroy then finds no instance and
            // also does nothing.
            if (_prefab == null)
            {
                return;
            }

            // The position is in world space even though a parent is given; the identity rotation
            // is replaced on the next line.
            gameObject = Object.Instantiate(
                _prefab,
                _position,
                Quaternion.identity,
                parent);
            gameObject.transform.forward = _forwardDirection.normalized;
            // Local scale is relative to the parent, so the parent's own scale multiplies it.
            gameObject.transform.localScale = _localScale;
        }

        public void Destroy()
        {
            if (gameObject != null)
            {
                Object.Destroy(gameObject);
            }
        }
    }
}
