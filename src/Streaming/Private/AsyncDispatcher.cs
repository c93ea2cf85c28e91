namespace Telvonex.MediaEngine.Streaming.Private
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using MediaEngine_Intermediate_DirectShow;
    using Telvonex.Core.Logging;

    /// <summary>
    /// The dispatcher used to dispatch function calls in order to avoid multi threaded issues.
    /// </summary>
    /// <remarks>
    /// Only one thread is created since this potentially minimizes multi threaded issues.
    /// </remarks>
    internal class AsyncDispatcher : IDisposable
    {
        /// <summary>
        /// Value returned by WaitForEvents when neither a graph event nor the work item event fired
        /// within its wait; only this value makes PumpDirectShowEvents run the periodic callback
        /// and keep waiting.
        /// </summary>
        private const uint WaitTimeout = 258u;

        private readonly ILog log = Log.Create();
        private readonly Action periodicCallback;
        private readonly Queue<WorkItem> workItemQueue = new Queue<WorkItem>();
        private readonly object workItemQueueLock = new object();
        private readonly int workItemTimeoutMs = 60000;
        private readonly Thread workerThread;
        private readonly object directShowLock = new object();
        private readonly AutoResetEvent workItemEvent = new AutoResetEvent(false);
        private DirectShowBridge directShowBridge;
        private bool disposed;
        private WorkItem currentWorkItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncDispatcher"/> class.
        /// </summary>
        /// <param name="periodicCallback">The periodic callback action.</param>
        public AsyncDispatcher(Action periodicCallback)
        {
            this.periodicCallback = periodicCallback;
            this.workerThread = new Thread(this.DispatchWorker);
            
            this.workerThread.SetApartmentState(ApartmentState.STA);
            this.workerThread.IsBackground = true;
            this.workerThread.Name = $"<{this.workerThread.ManagedThreadId}>{nameof(AsyncDispatcher)}";
            this.workerThread.Start();
        }

        /// <summary>
        /// Disposes this instance and releases all associated resources.
        /// </summary>
        public void Dispose()
        {
            this.log.Debug("Dispose initiated");
            this.EnqueueWorkItem(
                () =>
                {
                    // Runs as a queued work item, so every item queued before Dispose still
                    // completes first; items queued after it are abandoned here.
                    lock (this.workItemQueueLock)
                    {
                        // Guards against Dispose being called more than once, since each call
                        // queues another disposal item.
                        if (this.disposed)
                        {
                            return;
                        }

                        // The event is disposed while the lock is held, and EnqueueWorkItem checks
                        // the disposed flag under the same lock, so no later enqueue reaches Set
                        // on the disposed event.
                        this.workItemEvent.Dispose();

                        foreach (WorkItem item in this.workItemQueue)
                        {
                            Log.Debug($"Work item: '{item.Description}' abandoned during shut down.");
                            // Releases any thread blocked in DoWorkItem on an abandoned item;
                            // those items never run, so their Result stays unset and EndWorkItem
                            // yields default.
                            item.SetCompletedEvent();
                        }

                        this.workItemQueue.Clear();
                        this.disposed = true;
                        this.log.Debug("Dispatcher disposed");
                    }
                }, 
                null,
                false,
                nameof(this.Dispose));
        }

        /// <summary>
        /// Asynchronously invoke the provided work in a worker thread.
        /// </summary>
        /// <param name="item">The work item.</param>
        /// <returns>An <see cref="IAsyncResult"/> that can be used to poll or wait for results,
        /// or both; this value is also needed when invoking <see cref="EndWorkItem"/>, which returns the result
        /// of the work represented by this <see cref="WorkItem"/>. </returns>
        public IAsyncResult EnqueueWorkItem(WorkItem item)
        {
            lock (this.workItemQueueLock)
            {
                if (this.disposed)
                {
                    // Once disposed, the item is disposed at once and null is returned; DoWorkItem
                    // treats null as already complete and does not wait.
                    item.Dispose();
                    return null;
                }

                this.workItemQueue.Enqueue(item);
                this.workItemEvent.Set();
                return item;
            }
        }

        /// <summary>
        /// Asynchronously invoke the provided work in a worker thread.
        /// </summary>
        /// <param name="work">The work to be performed.</param>
        /// <param name="callback">An optional asynchronous callback, to be called when the work is complete.</param>
        /// <param name="isAwaitable">If <c>true</c> Work item is created with no specified context (NULL),
        /// If <c>false</c>, it acquires current context and it is invoked in the context on the callback Begin/End methods.</param>
        /// <param name="description">Optional description of <see cref="WorkItem"/>.</param>
        /// <returns>An <see cref="IAsyncResult"/> that can be used to poll or wait for results,
        /// or both; this value is also needed when invoking <see cref="EndWorkItem"/>, which
        /// returns the result of the work represented by this <see cref="WorkItem"/>.</returns>
        public IAsyncResult EnqueueWorkItem(
            Func<object> work,
            AsyncCallback callback = null,
            bool isAwaitable = false,
            [CallerMemberName] string description = "")
        {
            WorkItem item = CreateWorkItem(work, callback, isAwaitable, description);
            return this.EnqueueWorkItem(item);
        }

        /// <summary>
        /// Asynchronously invoke the provided work in a worker thread.
        /// </summary>
        /// <param name="work">The work to be performed.</param>
        /// <param name="callback">An optional asynchronous callback, to be called when the work is complete.</param>
        /// <param name="isAwaitable">If <c>true</c> Work item is created with no specified context (NULL),
        /// If <c>false</c>, it acquires current context and it is invoked in the context on the callback Begin/End methods.</param>
        /// <param name="description">Optional description of <see cref="WorkItem"/>.</param>
        /// <returns>An <see cref="IAsyncResult"/> that can be used to poll or wait for results,
        /// or both; this value is also needed when invoking <see cref="EndWorkItem"/>, which
        /// returns the result of the work represented by this <see cref="WorkItem"/>.</returns>
        public IAsyncResult EnqueueWorkItem(
            Action work,
            AsyncCallback callback = null,
            bool isAwaitable = false,
            [CallerMemberName] string description = "")
        {
            return this.EnqueueWorkItem(Wrap(work), callback, isAwaitable, description);
        }

        /// <summary>
        /// Asynchronously invoke the provided work in a worker thread.
        /// </summary>
        /// <param name="work">The work to be performed.</param>
        /// <param name="callback">An optional asynchronous callback, to be called when the work is complete.</param>
        /// <param name="description">Optional description of <see cref="WorkItem"/>.</param>
        /// <returns>An <see cref="IAsyncResult"/> that can be used to poll or wait for results,
        /// or both; this value is also needed when invoking <see cref="EndWorkItem"/>, which
        /// returns the result of the work represented by this <see cref="WorkItem"/>.</returns>
        public IAsyncResult EnqueueWorkItemAfterClear(
            Action work,
            AsyncCallback callback = null,
            [CallerMemberName] string description = "")
        {
            lock (this.workItemQueueLock)
            {
                // Unlike EnqueueWorkItem, nothing has been created yet at this point, so there is
                // nothing to dispose before returning null.
                if (this.disposed)
                {
                    return null;
                }

                WorkItem item = CreateWorkItem(Wrap(work), callback, false, description);

                // Dropped items are signalled as complete without running, so callers waiting on
                // them return with a default result instead of blocking forever; their callbacks
                // are never invoked.
                foreach (WorkItem pendingItem in this.workItemQueue)
                {
                    pendingItem.SetCompletedEvent();
                }

                this.log.Debug(
                    $"Clearing dispatcher queue for '{this.workerThread.Name}'");
                this.workItemQueue.Clear();
                this.workItemQueue.Enqueue(item);

                this.workItemEvent.Set();
                return item;
            }
        }

        /// <summary>
        /// Creates a <see cref="WorkItem"/> which can be enqueued in the dispatcher's queue to be dispatched
        /// later.
        /// </summary>
        /// <param name="work">The work to be performed.</param>
        /// <param name="callback">An optional asynchronous callback, to be called when the work is complete.</param>
        /// <param name="isAwaitable">If <c>true</c> Work item is created with no specified context (NULL),
        /// If <c>false</c>, it acquires current context and it is invoked in the context on the callback Begin/End methods.</param>
        /// <param name="description">Optional description of <see cref="WorkItem"/>.</param>
        /// <returns>A <see cref="WorkItem"/> which can be passed to
        /// <see cref="EnqueueWorkItem(Func&lt;object&gt;,AsyncCallback,bool,string)"/>.</returns>
        public static WorkItem CreateWorkItem(
            Func<object> work,
            AsyncCallback callback = null,
            bool isAwaitable = false,
            string description = "")
        {
            return new WorkItem(
                work,
                callback,
                SynchronizationContext.Current,
                isAwaitable,
                description);
        }

        /// <summary>
        /// Creates a <see cref="WorkItem"/> which can be enqueued in the dispatcher's queue to be dispatched
        /// later.
        /// </summary>
        /// <param name="work">The work to be performed.</param>
        /// <param name="callback">An optional asynchronous callback, to be called when the work is complete.</param>
        /// <param name="isAwaitable">If <c>true</c> Work item is created with no specified context (NULL),
        /// If <c>false</c>, it acquires current context and it is invoked in the context on the callback Begin/End methods.</param>
        /// <param name="description">Optional description of <see cref="WorkItem"/>.</param>
        /// <returns>A <see cref="WorkItem"/> which can be passed to
        /// <see cref="EnqueueWorkItem(Func&lt;object&gt;,AsyncCallback,bool,string)"/>.</returns>
        public static WorkItem CreateWorkItem(
            Action work,
            AsyncCallback callback = null,
            bool isAwaitable = false,
            string description = "")
        {
            return CreateWorkItem(Wrap(work), callback, isAwaitable, description);
        }

        /// <summary>
        /// Ends the invocation of the work item. Waits until the result is complete.
        /// </summary>
        /// <typeparam name="T">The result type.</typeparam>
        /// <param name="ar">The <see cref="IAsyncResult"/> that identifies the invoked work item.</param>
        /// <returns>The result of the invoked work. Returns default(T) if <paramref name="ar"/> is not
        /// a <see cref="WorkItem"/> or the work returned <c>null</c>.</returns>
        public static T EndWorkItem<T>(IAsyncResult ar)
        {
            if (ar is WorkItem item)
            {
                if (item.Error != null)
                {
                    item.Dispose();

                    // A MediaStreamException from the work is rethrown as it is so callers can
                    // catch it by type; any other error is wrapped with the original as its inner
                    // exception.
                    if (item.Error is MediaStreamException mediaStreamException)
                    {
                        throw mediaStreamException;
                    }
                    else
                    {
                        throw new MediaStreamException("Exception in EndWorkItem", item.Error);
                    }
                }

                // A null result becomes default(T), so a value-type T gets zero rather than
                // throwing; a non-null result of the wrong type throws InvalidCastException.
                T result = item.Result == null ? default : (T)item.Result;
                item.Dispose();
                return result;
            }

            return default;
        }

        /// <summary>
        /// <para>Enqueue a work item for the main pipeline thread, and wait for it to complete.</para>
        /// <para>This should only be used with methods that return quickly, i.e. methods that simply
        /// tell the DirectShow graph to do something instead of waiting for the action to take
        /// place. Attempting to run long-running methods with this method will cause the dispatcher to
        /// timeout (which rarely stops the work and only results in a warning in the log).</para>
        /// </summary>
        /// <param name="work">Method to run on the main pipeline thread.</param>
        /// <param name="description">Optional description of <see cref="WorkItem"/>.</param>
        public void DoWorkItem(Action work, [CallerMemberName] string description = "")
        {
            IAsyncResult result = this.EnqueueWorkItem(Wrap(work), null, true, description);
            using (result as WorkItem)
            {
                // A null result means the dispatcher was already disposed and there is nothing to
                // wait for; "is false" is true only when the 60 second wait times out.
                if (result?.AsyncWaitHandle.WaitOne(this.workItemTimeoutMs, true) is false)
                {
                    // May deadlock - we don't want to deadlock. Report the assumed deadlock...
                    this.ReportAssumedDeadlock(description);

                    // ... but recover (we actually want to block the caller!)
                    result?.AsyncWaitHandle.WaitOne(Timeout.Infinite, true);
                    Log.Warn("Recovered from assumed deadlock");
                }

                // Any exception from the work is rethrown on the caller's thread here.
                EndWorkItem<object>(result);
            }
        }

        /// <summary>
        /// <para>Enqueue a work item for an execution thread, and wait for it to complete.</para>
        /// <para>This should only be used with methods that return quickly, i.e. methods that simply
        /// tell the DirectShow graph to do something instead of waiting for the action to take
        /// place. Attempting to run long-running methods with this method will cause the dispatcher to
        /// timeout (which rarely stops the work and only results in a warning in the log).</para>
        /// </summary>
        /// <param name="work">Method to run.</param>
        /// <param name="description">Optional description of <see cref="WorkItem"/>.</param>
        /// <typeparam name="T">Return type of <paramref name="work"/>.</typeparam>
        /// <returns>The result of <paramref name="work"/>.</returns>
        public T DoWorkItem<T>(Func<object> work, [CallerMemberName] string description = "")
        {
            IAsyncResult result = this.EnqueueWorkItem(work, null, true, description);

            if (result?.AsyncWaitHandle.WaitOne(this.workItemTimeoutMs, true) is false)
            {
                // May deadlock - we don't want to deadlock. Report the assumed deadlock...
                this.ReportAssumedDeadlock(description);

                // ... but recover (we actually want to block the caller!)
                result?.AsyncWaitHandle.WaitOne(Timeout.Infinite, true);
                Log.Warn("Recovered from assumed deadlock");
            }

            // Any exception from the work is rethrown on the caller's thread here, not on the
            // worker.
            return EndWorkItem<T>(result);
        }

        /// <summary>
        /// Sets the DirectShow bridge whose events are pumped by the dispatcher thread.
        /// </summary>
        /// <param name="value">The graph manager to set up async dispatch handling for.</param>
        public void SetDirectShowGraphManager(DirectShowBridge value)
        {
            lock (this.directShowLock)
            {
                this.directShowBridge = value;
            }
        }

        private void DispatchWorker()
        {
            try
            {
                // The flag is set only by the disposal work item while it holds the queue lock, so
                // the loop ends after the pass in which that item ran.
                while (!this.disposed)
                {
                    // With a bridge set, the graph wait already blocked until work arrived or
                    // events were pending, so no extra idle wait is needed; without one, the
                    // thread sleeps on the event for at most one second per pass and then rechecks
                    // the disposed flag.
                    if(this.PumpDirectShowEvents() == false)
                    {
                        // Idle waiting for work items from queue.
                        this.workItemEvent.WaitOne(1000, true);
                    }

                    // No events, or no directshow graph. Perform work items
                    this.PerformWorkItems();
                }
                
                this.log.Debug("DirectShow dispatcher thread ran to completion.");
            }
            finally
            {
                // The worker is an STA thread and may have had a WPF dispatcher created on it by
                // work items; shutting it down here lets that dispatcher release its resources
                // when the thread ends.
                var dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
                if (!(dispatcher is null) && !dispatcher.HasShutdownStarted)
                {
                    dispatcher.InvokeShutdown();
                }
            }
        }

        private bool PumpDirectShowEvents()
        {
            lock (this.directShowLock)
            {
                if (this.directShowBridge != null)
                {
                    bool waitHandleAddRefSuccess = false;
                    // The raw handle goes to native code, so its reference count is raised first
                    // so the handle cannot be closed while the native wait still uses it; every
                    // successful AddRef must be matched by the DangerousRelease below.
                    this.workItemEvent.SafeWaitHandle.DangerousAddRef(ref waitHandleAddRefSuccess);
                    if (!waitHandleAddRefSuccess)
                    {
                        Log.Error("Failed to increment reference count on workItemEvents wait handle");
                        return false;
                    }

                    IntPtr handle = this.workItemEvent.SafeWaitHandle.DangerousGetHandle();
                    
                    try
                    {
                        // Wait for graph events or a new work item; on timeout run the periodic callback.
                        while (this.directShowBridge.WaitForEvents(handle) == WaitTimeout)
                        {
                            // Call periodic
                            this.periodicCallback();
                        }
                    }
                    finally
                    {
                        // Runs even if WaitForEvents or the periodic callback throws.
                        this.workItemEvent.SafeWaitHandle.DangerousRelease();
                    }
                    
                    this.directShowBridge.PumpPendingEvents();
                    return true;
                }

                return false;
            }
        }

        private void PerformWorkItems()
        {
            while (true)
            {
                // Fetch work item
                WorkItem item;
                lock (this.workItemQueueLock)
                {
                    // The queue is checked and dequeued under the lock, but the work runs outside
                    // it, so other threads can keep enqueuing while an item executes.
                    if (!this.workItemQueue.Any())
                    {
                        break;
                    }

                    item = this.workItemQueue.Dequeue();
                    // Recorded only so that a deadlock report can name the item that is still
                    // running.
                    this.currentWorkItem = item;
                }

                // Graph events are pumped and the periodic callback runs before every item, so a
                // long queue cannot starve graph event handling.
                lock (this.directShowLock)
                {
                    if (this.directShowBridge != null)
                    {
                        this.directShowBridge.PumpPendingEvents();
                        this.periodicCallback();
                    }
                }

                // Perform item
                try
                {
                    this.log.Trace($"Performing work item: {item.Description}");
                    item.Result = item.Work();
                    this.log.Trace($"{item.Description} done");
                }
                catch (Exception ex) when (ex.IsNotFatal())
                {
                    this.log.Warn($"Invoked method {item.Description} threw an exception. {ex}");
                    item.Error = ex;
                }

                // Complete item
                item.SetCompletedEvent();
                this.currentWorkItem = null;

                if (item.Callback != null)
                {
                    if (item.CallingContext != null)
                    {
                        // Use the captured synchronization context to asynchronously invoke the callback
                        // on the thread where the Begin method was invoked.
                        item.CallingContext.Post(this.PostItemCallback, item);
                    }
                    else
                    {
                        // FailOnFaulted observes the task, although PostItemCallback already
                        // catches and logs every exception itself.
                        Task.Run(() =>
                        {
                            PostItemCallback(item);
                        }).FailOnFaulted();
                    }
                }
            }
        }

        private void ReportAssumedDeadlock(string description)
        {
            // Reads the current item and queue count without taking the lock, so the logged values
            // are only approximate.
            Log.Warn($"Potential deadlock discovered on '{workerThread.Name}' when waiting for: '{description}' Dispatcher currently processing: '{currentWorkItem?.Description ?? "None"}' queue size: {workItemQueue.Count}");
        }

        private void PostItemCallback(object state)
        {
            WorkItem item = (WorkItem)state;
            try
            {
                item.Callback(item);
            }
            catch (Exception ex)
            {
                this.log.Error($"Exception caught: {ex}");
            }
        }

        /// <summary>
        /// Wraps a <see cref="Func{TResult}"/>() for queueing by wrapping a <see cref="Action"/>() and calling
        /// it, then returning <c>null</c>.
        /// </summary>
        /// <param name="action">The <see cref="Action"/> to wrap.</param>
        private static Func<object> Wrap(Action action)
        {
            // Lets Action work share the Func<object> path; the null it returns makes EndWorkItem
            // yield default(T).
            return () =>
            {
                action();
                return null;
            };
        }
    }
}
