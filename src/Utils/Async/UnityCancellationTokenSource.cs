/*
 * A cancellation token source that also cancels when the application quits. Every constructor
 * subscribes to Application.quitting, the handler cancels only if the source is not yet disposed,
 * and Dispose unsubscribes before releasing the base source.
 */
using System;
using System.Threading;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Async
{
    public class UnityCancellationTokenSource : CancellationTokenSource
    {
        public UnityCancellationTokenSource()
        {
            AssignQuitEvents();
        }

        public UnityCancellationTokenSource(int millisecondsDelay) : base(millisecondsDelay)
        {
            AssignQuitEvents();
        }

        public UnityCancellationTokenSource(TimeSpan delay) : base(delay)
        {
            AssignQuitEvents();
        }

        public bool IsDisposed { get; private set; }

        public void AssignQuitEvents()
        {
            // The static quitting event keeps a reference to this source until it is disposed.
            Application.quitting += CheckIfDisposedAndCancel;
        }

        public void CheckIfDisposedAndCancel()
        {
            // Cancel on a disposed source throws ObjectDisposedException, so this guard is needed.
            if (!IsDisposed)
            {
                Cancel();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The flag is set before the base dispose so that a quit event arriving meanwhile
            // skips Cancel.
            IsDisposed = true;
            Application.quitting -= CheckIfDisposedAndCancel;
            base.Dispose(disposing);
        }
    }
}
