// Stand-in for the maker's Brimerix.Threading library: dispatching work to the main (UI) thread
// or to a dedicated thread, and reporting what the dispatched work throws.
using System;
using System.Threading.Tasks;

namespace Brimerix.Threading
{
    public interface IThreadDispatcher
    {
        Task InvokeAsync(Action action);
    }

    /// <summary>Runs work on a WPF dispatcher's thread.</summary>
    public class ThreadDispatcher : IThreadDispatcher
    {
        private readonly System.Windows.Threading.Dispatcher _dispatcher;

        public ThreadDispatcher(System.Windows.Threading.Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public Task InvokeAsync(Action action) => _dispatcher.InvokeAsync(action).Task;
    }

    public static class MainThreadDispatcher
    {
        /// <summary>Null until the application sets it; work then runs on the caller's thread.</summary>
        public static IThreadDispatcher Dispatcher { get; set; }

        /// <summary>Raised with the exception that a dispatched action threw.</summary>
        public static event UnhandledExceptionEventHandler ExceptionOccurredEvent;

        public static Task InvokeAsync(Action action, bool logDispatchLatency = false)
        {
            Action guarded = () =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    ExceptionOccurredEvent?.Invoke(null, new UnhandledExceptionEventArgs(e, false));
                }
            };
            var dispatcher = Dispatcher;
            if (dispatcher == null)
            {
                guarded();
                return Task.CompletedTask;
            }
            return dispatcher.InvokeAsync(guarded);
        }
    }
}

namespace Brimerix.Threading
{
    using System.Collections.Concurrent;
    using System.Threading;

    /// <summary>Runs work, in order, on a thread of its own until it quits.</summary>
    public class DedicatedDispatcher : IThreadDispatcher
    {
        private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        private readonly TaskCompletionSource<bool> _stopped = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public DedicatedDispatcher(string name)
        {
            var thread = new Thread(Run) { IsBackground = true, Name = name };
            thread.Start();
        }

        public Task InvokeAsync(Action action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            try
            {
                _work.Add(() =>
                {
                    try
                    {
                        action();
                        done.SetResult(true);
                    }
                    catch (Exception e)
                    {
                        done.SetException(e);
                    }
                });
            }
            catch (InvalidOperationException)
            {
                done.SetCanceled();
            }
            return done.Task;
        }

        /// <summary>Runs the work already given, then ends the thread.</summary>
        public Task QuitSafely()
        {
            _work.CompleteAdding();
            return _stopped.Task;
        }

        private void Run()
        {
            foreach (var action in _work.GetConsumingEnumerable())
            {
                action();
            }
            _stopped.SetResult(true);
        }
    }
}
