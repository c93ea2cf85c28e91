/*
 * Represents one queued unit of work as an IAsyncResult: it carries the work delegate, a
 * completion callback and a description, and stores the result or error once the work has run. An
 * item built as awaitable owns a manual-reset wait handle and drops the calling context. Any other
 * item has no handle and keeps the context.
 */
using System;
using System.Threading;

namespace Telvonex.MediaEngine.Streaming.Private
{
    internal class WorkItem : IAsyncResult, IDisposable
    {
        private readonly ManualResetEvent waitHandle;
        private readonly object syncRoot;

        /// <summary>
        /// An awaitable item is waited on through its handle and gets no calling context; any other
        /// item has no handle and keeps the context its callback is posted to.
        /// </summary>
        public WorkItem(Func<object> work, AsyncCallback callback, SynchronizationContext callingContext, bool isAwaitable, string description)
        {
            this.Work = work;
            this.Callback = callback;
            this.Description = description;
            this.syncRoot = new object();
            this.waitHandle = isAwaitable ? new ManualResetEvent(false) : null;
            this.CallingContext = isAwaitable ? null : callingContext;
        }

        public SynchronizationContext CallingContext { get; set; }
        public Exception Error { get; set; }
        public bool IsCompleted { get; set; }
        /// <summary>
        /// Only awaitable items own a handle, so items built without that flag throw here.
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (this.waitHandle == null)
                    throw new InvalidOperationException("WorkItem needs to be constructed with the awaitable parameter set to true in order to acces the AsyncWaitHandle");

                lock (this.syncRoot)
                { return this.waitHandle; }
            }
        }
        /// <summary>
        /// These two are never assigned, so AsyncState is always null and CompletedSynchronously is
        /// always false.
        /// </summary>
        object IAsyncResult.AsyncState { get; }
        bool IAsyncResult.CompletedSynchronously { get; }
        public object Result { get; set; }
        public Func<object> Work { get; }
        public string Description { get; }
        public AsyncCallback Callback { get; }

        public void Dispose()
        {
            this.waitHandle?.Dispose();
        }

        /// <summary>
        /// Marks the item done and, for awaitable items, releases any threads waiting on the
        /// handle. The event stays signaled, so later waits return at once.
        /// </summary>
        public void SetCompletedEvent()
        {
            lock (this.syncRoot)
            {
                this.IsCompleted = true;
                this.waitHandle?.Set();
            }
        }
    }
}
