/*
 * Bridges Unity coroutines and .NET tasks. An enumerator can be stepped as a task, a task can be
 * polled as a coroutine, a task can be fired and forgotten, and several boolean tasks can be
 * combined so the first true result wins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MapOperator.Runtime.Utils.Async
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Each MoveNext is followed by one Task.Yield, and yielded values are ignored, so a
        /// yielded wait object counts as a single step.
        /// </summary>
        public static async Task AsAsync(this IEnumerator enumerator)
        {
            while (enumerator.MoveNext())
            {
                await Task.Yield();
            }
        }

        /// <summary>
        /// The task is polled once per frame when run as a coroutine. A faulted task rethrows its
        /// AggregateException, and a cancelled one ends quietly.
        /// </summary>
        public static IEnumerator AsIEnumerator(this Task task)
        {
            while (!task.IsCompleted)
            {
                yield return null;
            }

            if (task.IsFaulted)
            {
                if (task.Exception != null) throw task.Exception;
            }
        }
        
        public static IEnumerator AsIEnumerator(this ValueTask task)
        {
            while (!task.IsCompleted)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Being async void, any exception from the awaited task is raised on the synchronization
        /// context rather than being lost in an unobserved task.
        /// </summary>
        public static async void WrapErrors(this Task task)
        {
            await task;
        }
        
        public static async void WrapErrors(this ValueTask task)
        {
            await task;
        }
    
        /// <summary>
        /// Returns true as soon as any task finishes with true. Returns false once all have
        /// finished with false, or at once for an empty set. Duplicate tasks are merged by the set,
        /// and a faulted task makes Result throw.
        /// </summary>
        public static async Task<bool> LogicalAny(this IEnumerable<Task<bool>> tasks, CancellationToken cancellationToken)
        {
            var remainingTasks = new HashSet<Task<bool>>(tasks);
            while (remainingTasks.Any())
            {
                // Cancellation is only checked between completions, not while waiting inside
                // WhenAny.
                cancellationToken.ThrowIfCancellationRequested();
                
                var finishedTask = await Task.WhenAny(remainingTasks);
                if (finishedTask.Result)
                    return true;
    
                remainingTasks.Remove(finishedTask);
            }
            return false;
        }
    }
}
