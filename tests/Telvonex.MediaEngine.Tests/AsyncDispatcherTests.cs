/*
 * Tests for AsyncDispatcher, each run on a fresh dispatcher because xUnit builds a new instance of
 * this class for every test and calls Dispose after it. They check that work runs on a separate
 * STA thread, that failures surface as MediaStreamException, where completion callbacks run, that
 * a clear drops queued items without running them, what disposal does, and that graph events from
 * a DirectShowBridge reach its delegate on the worker.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using MediaEngine_Intermediate_DirectShow;
using Telvonex.MediaEngine.Streaming;
using Telvonex.MediaEngine.Streaming.Data;
using Telvonex.MediaEngine.Streaming.Private;
using Xunit;

namespace Telvonex.MediaEngine.Tests
{
    public sealed class AsyncDispatcherTests : IDisposable
    {
        /// <summary>
        /// Bounds every blocking wait, so a stuck dispatcher fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);

        private readonly AsyncDispatcher dispatcher = new AsyncDispatcher(() => { });

        public void Dispose()
        {
            // AfterDispose_EnqueueWorkItemReturnsNull has already disposed the dispatcher, so that
            // test also depends on a second Dispose not throwing.
            dispatcher.Dispose();
        }

        [Fact]
        public void DoWorkItem_ReturnsTheResultComputedOnTheWorker()
        {
            var worker = dispatcher.DoWorkItem<int>(() => Thread.CurrentThread.ManagedThreadId);

            // A thread id different from the test thread's shows the delegate ran on another
            // thread; the next line expects that thread to be in the single-threaded apartment.
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, worker);
            Assert.Equal(ApartmentState.STA, dispatcher.DoWorkItem<ApartmentState>(() => Thread.CurrentThread.GetApartmentState()));
        }

        [Fact]
        public void WorkExceptions_ArriveAsMediaStreamException()
        {
            var failure = new InvalidOperationException();
            var streamFailure = new MediaStreamException("stream failed", null);

            // A plain exception is expected wrapped, with the original as InnerException.
            var wrapped = Assert.Throws<MediaStreamException>(() => dispatcher.DoWorkItem<object>(() => throw failure));
            // A MediaStreamException is expected to pass through as the same instance, not wrapped
            // again.
            var asThrown = Assert.Throws<MediaStreamException>(() => dispatcher.DoWorkItem<object>(() => throw streamFailure));
            // The Action overload is expected to wrap failures the same way as the Func overload.
            var fromAction = Assert.Throws<MediaStreamException>(() => dispatcher.DoWorkItem(() => { throw failure; }));

            Assert.Same(failure, wrapped.InnerException);
            Assert.Same(streamFailure, asThrown);
            Assert.Same(failure, fromAction.InnerException);
        }

        [Fact]
        public void Callbacks_GoToTheCallersContext_UnlessTheItemIsAwaitable()
        {
            var context = new RecordingContext();
            var callbacks = new BlockingCollection<string>();
            var callerContext = SynchronizationContext.Current;
            // The recording context is current only while the items are enqueued and is restored
            // before the callbacks are awaited, so the test expects the dispatcher to take the
            // caller's context at enqueue time.
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                dispatcher.EnqueueWorkItem(() => { }, ar => callbacks.Add("posted"));
                // With true as the third argument, this callback is expected to run without going
                // through the recording context.
                dispatcher.EnqueueWorkItem(() => 1, ar => callbacks.Add("pooled"), true);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(callerContext);
            }

            Assert.True(callbacks.TryTake(out var first, Patience));
            Assert.True(callbacks.TryTake(out var second, Patience));
            // The two callbacks may finish in either order, so they are sorted before comparing;
            // one Post shows only the first item's callback went through the context.
            Assert.Equal(new[] { "pooled", "posted" }, new[] { first, second }.OrderBy(callback => callback));
            Assert.Equal(1, context.Posts);
        }

        [Fact]
        public void EnqueueWorkItemAfterClear_CompletesTheDroppedItemsWithoutRunningThem()
        {
            var gate = new ManualResetEvent(false);
            var dropped = false;
            // Holds the worker on the gate, so the next item is still waiting in the queue when
            // the clear is requested.
            dispatcher.EnqueueWorkItem(() => { gate.WaitOne(Patience); });
            var droppedItem = dispatcher.EnqueueWorkItem(() => dropped = true, null, true);

            var clearing = dispatcher.EnqueueWorkItemAfterClear(() => { });
            gate.Set();

            Assert.True(droppedItem.IsCompleted);
            // DoWorkItem returns only after its own item has run, and the clearing item was queued
            // ahead of it, so it must be complete by then.
            dispatcher.DoWorkItem(() => { });
            Assert.True(clearing.IsCompleted);
            Assert.False(dropped);
        }

        [Fact]
        public void AfterDispose_EnqueueWorkItemReturnsNull()
        {
            dispatcher.Dispose();

            // Disposal runs as a queued item; an item queued before it ran is completed unrun.
            var queuedBehindDispose = dispatcher.EnqueueWorkItem(() => 1, null, true);
            // If disposal has already run, EnqueueWorkItem gives null and the ?? true lets that
            // pass; otherwise the item's wait handle must signal within Patience.
            Assert.True(queuedBehindDispose?.AsyncWaitHandle.WaitOne(Patience) ?? true);

            Assert.Null(dispatcher.EnqueueWorkItem(() => 2, null, true));
        }

        [Fact]
        public void GraphEvents_TheBridgeQueues_ReachItsDelegateOnTheWorker_AndWorkStillRuns()
        {
            var graphEvents = new BlockingCollection<int[]>();
            // The third slot records the thread the delegate ran on, in place of the event's
            // second parameter.
            var bridge = new DirectShowBridge((eventCode, param1, param2) => graphEvents.Add(new[] { eventCode, param1, Thread.CurrentThread.ManagedThreadId }));
            dispatcher.SetDirectShowGraphManager(bridge);

            var worker = dispatcher.DoWorkItem<int>(() =>
            {
                bridge.Run();
                return Thread.CurrentThread.ManagedThreadId;
            });

            Assert.True(graphEvents.TryTake(out var graphEvent, Patience));
            // Running the graph on the worker is expected to give one StateChange event with
            // Running, delivered on that same worker thread.
            Assert.Equal(new[] { (int)GraphEventCode.StateChange, (int)FilterGraphState.Running, worker }, graphEvent);
            // After the graph event, ordinary work must still run.
            Assert.Equal(42, dispatcher.DoWorkItem<int>(() => 42));
        }

        private class RecordingContext : SynchronizationContext
        {
            public int Posts { get; private set; }

            public override void Post(SendOrPostCallback d, object state)
            {
                Posts++;
                // Hands the callback to the thread pool, since nothing pumps this context; Posts
                // counts each call.
                ThreadPool.QueueUserWorkItem(_ => d(state));
            }
        }
    }
}
