// Stand-in for the maker's core library (not available here): the exception and task extensions
// that src/ calls.
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Telvonex.Core
{
    internal static class ExceptionExtensions
    {
        /// <summary>
        /// Rethrows the exception keeping the stack trace it was first thrown with.
        /// </summary>
        public static void Rethrow(this Exception exception)
        {
            ExceptionDispatchInfo.Capture(exception).Throw();
        }
    }
}

namespace Telvonex.Core.Logging
{
    internal static class FailureExtensions
    {
        public static bool IsNotFatal(this Exception exception)
        {
            return !(exception is OutOfMemoryException
                || exception is StackOverflowException
                || exception is ThreadAbortException
                || exception is AccessViolationException);
        }

        /// <summary>
        /// Observes a faulted task, so its exception is logged instead of going unobserved.
        /// </summary>
        public static Task FailOnFaulted(this Task task)
        {
            return task.ContinueWith(t => Log.Error(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
