/*
 * Base for generation steps: RunAsync runs the subclass's GenerateAsync at most once successfully,
 * either directly or on a thread-pool task, then marks the generator done and sets Progress to 1.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Interfaces
{
    public abstract class Generator
    {
        private float _progress;
        public event Action<Generator> OnProgressUpdated;

        public float Progress
        {
            get => _progress;
            // Every set fires OnProgressUpdated with this generator, even when the value is
            // unchanged.
            protected set
            {
                _progress = value;
                OnProgressUpdated?.Invoke(this);
            }
        }
        public bool IsDone { get; private set; }
        protected virtual bool RunOnMainThread => false;
        public virtual bool BeforeNavigation => false;

        public async Task RunAsync(CancellationToken token)
        {
            // Repeat calls after a successful run return at once; a failed run leaves IsDone
            // false, so it can be run again.
            if (IsDone)
            {
                return;
            }

            try
            {
                // When RunOnMainThread is false, Task.Run moves GenerateAsync to the thread pool,
                // and a token already cancelled makes that task cancel without running it.
                if (RunOnMainThread)
                    await GenerateAsync(token);
                else
                    await Task.Run(() => GenerateAsync(token), token);
            }
            catch (Exception e)
            {
                // The exception is logged through Unity and rethrown, so IsDone and the final
                // Progress are skipped.
                Debug.LogException(e);
                throw;
            }

            IsDone = true;
            Progress = 1;
        }

        protected abstract Task GenerateAsync(CancellationToken token);
    }
}
