// Stand-in for the engine's UnityEvent and RaycastHit: a listener list and a plain hit record.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent<T0>
    {
        private readonly List<Action<T0>> _listeners = new List<Action<T0>>();

        public void Invoke(T0 arg0)
        {
            foreach (var listener in _listeners.ToArray())
                listener(arg0);
        }
    }
}

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
    }
}
