using System;
using System.Collections.Concurrent;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Threads
{
    /// <summary>
    /// Runs actions from any thread on the engine's main thread, in the Update of a hidden
    /// component. The queue is static, so actions queued before InitUnityThread or after
    /// DestroySelf wait for the next dispatcher instead of being lost.
    /// </summary>
    public class MainThreadDispatcher : MonoBehaviour
    {
        private static readonly ConcurrentQueue<Action> s_actions = new ConcurrentQueue<Action>();
        private static MainThreadDispatcher s_instance;
        private static int s_mainThreadId = -1;

        /// <summary>
        /// Call on the main thread. A second call while a dispatcher exists does nothing.
        /// </summary>
        public static void InitUnityThread(bool visible = false)
        {
            if (s_instance != null) return;

            s_mainThreadId = Environment.CurrentManagedThreadId;
            var gameObject = new GameObject("MainThreadDispatcher");
            // Hidden and not saved with the scene unless asked to be visible.
            if (!visible)
                gameObject.hideFlags = HideFlags.HideAndDontSave;

            s_instance = gameObject.AddComponent<MainThreadDispatcher>();
        }

        /// <summary>
        /// Queues the action for the next Update, also when called on the main thread, so the
        /// caller never runs it inline. Actions run in the order they were queued.
        /// </summary>
        public static void ExecuteInUpdate(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            s_actions.Enqueue(action);
        }

        /// <summary>
        /// Removes the dispatcher. Called on the main thread, it first runs what is still queued,
        /// so work handed over at the end of a generation is not dropped.
        /// </summary>
        public static void DestroySelf()
        {
            if (s_instance == null) return;

            if (Environment.CurrentManagedThreadId == s_mainThreadId)
            {
                RunQueued();
            }

            Destroy(s_instance.gameObject);
            s_instance = null;
        }

        private void Update()
        {
            RunQueued();
        }

        private void OnDestroy()
        {
            if (s_instance == this) s_instance = null;
        }

        private static void RunQueued()
        {
            // Only what is queued now runs; actions queued by these actions wait for the next
            // frame. A failing action is logged and the rest still run.
            int count = s_actions.Count;
            for (int i = 0; i < count && s_actions.TryDequeue(out Action action); i++)
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }
    }
}
