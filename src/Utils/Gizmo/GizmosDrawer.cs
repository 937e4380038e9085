/*
 * Keeps one scene component that forwards Unity's gizmo-drawing callback to a static event, so
 * code without its own MonoBehaviour can draw gizmos by subscribing.
 */
using System;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Gizmo
{
    public class GizmosDrawer : MonoBehaviour
    {
        private static GizmosDrawer s_instance;
        public static event Action onDrawGizmos;

        private void Awake()
        {
            if (s_instance != null)
            {
                // Removes only the duplicate component, leaving its GameObject in place.
                Destroy(this);
                return;
            }

            s_instance = this;
        }
        public static GizmosDrawer Create()
        {
            if (s_instance != null)
                return s_instance;
            var go = new GameObject { name = "GizmoDrawer", hideFlags = HideFlags.HideInInspector };
            // AddComponent runs Awake at once on this new active object, which records the
            // component as s_instance.
            return go.AddComponent<GizmosDrawer>();
        }
        private void OnDestroy()
        {
            // Destroying the drawer drops every subscriber; a destroyed duplicate leaves them.
            if (s_instance == this)
                onDrawGizmos = null;
        }
        private void OnDrawGizmos()
        {
            onDrawGizmos?.Invoke();
        }
    }
}
