// Stand-in for the maker's Brimerix.Tasks library: an asynchronous lock, timeouts on tasks and the
// store of requests that wait for their replies.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace Brimerix.Tasks
{
    /// <summary>
    /// Runs the work given to it one at a time, in the order it was given. Work that CancelAll
    /// drops before it ran finishes without running and without throwing.
    /// </summary>
    public class AsyncLock
    {
        private readonly object _sync = new object();
        private readonly Queue<TaskCompletionSource<bool>> _waiters = new Queue<TaskCompletionSource<bool>>();
        private bool _held;

        public async Task InvokeTaskLocked(Func<Task> func, [CallerMemberName] string name = null)
        {
            if (!await Acquire())
            {
                return;
            }
            try
            {
                await func();
            }
            finally
            {
                Release();
            }
        }

        public async Task<T> InvokeTaskWithResultLocked<T>(Func<Task<T>> func, T defaultValue)
        {
            if (!await Acquire())
            {
                return defaultValue;
            }
            try
            {
                return await func();
            }
            finally
            {
                Release();
            }
        }

        public Task InvokeLocked(Action action)
        {
            return InvokeTaskLocked(() =>
            {
                action();
                return Task.CompletedTask;
            });
        }

        public void CancelAll()
        {
            lock (_sync)
            {
                while (_waiters.Count > 0)
                {
                    _waiters.Dequeue().TrySetResult(false);
                }
            }
        }

        /// <summary>True once the lock is this caller's; false when CancelAll dropped the wait.</summary>
        private Task<bool> Acquire()
        {
            lock (_sync)
            {
                if (!_held)
                {
                    _held = true;
                    return Task.FromResult(true);
                }
                var waiter = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                _waiters.Enqueue(waiter);
                return waiter.Task;
            }
        }

        private void Release()
        {
            lock (_sync)
            {
                while (_waiters.Count > 0)
                {
                    if (_waiters.Dequeue().TrySetResult(true))
                    {
                        return;
                    }
                }
                _held = false;
            }
        }
    }

    public static class TaskExtensions
    {
        /// <summary>Throws TimeoutException when the timeout passes first, else ends as the task does.</summary>
        public static async Task TimeoutAfter(this Task task, TimeSpan timeout)
        {
            using (var cancel = new CancellationTokenSource())
            {
                if (await Task.WhenAny(task, Task.Delay(timeout, cancel.Token)) != task)
                {
                    throw new TimeoutException($"The operation did not finish within {timeout}");
                }
                cancel.Cancel();
            }
            await task;
        }

        public static async Task<T> TimeoutAfter<T>(this Task<T> task, TimeSpan timeout)
        {
            await ((Task)task).TimeoutAfter(timeout);
            return await task;
        }
    }

    /// <summary>The requests that wait for a reply, each under its own id.</summary>
    public class PendingTasksStore
    {
        private readonly object _sync = new object();
        private readonly Dictionary<int, TaskCompletionSource<ValueSet>> _pending = new Dictionary<int, TaskCompletionSource<ValueSet>>();
        private int _lastId;

        public int Add(out Task<ValueSet> reply)
        {
            var source = new TaskCompletionSource<ValueSet>(TaskCreationOptions.RunContinuationsAsynchronously);
            reply = source.Task;
            lock (_sync)
            {
                int id = ++_lastId;
                _pending.Add(id, source);
                return id;
            }
        }

        public bool Complete(int id, ValueSet reply) => Take(id)?.TrySetResult(reply) ?? false;

        public bool Fail(int id, Exception error) => Take(id)?.TrySetException(error) ?? false;

        public void FailAll(Exception error)
        {
            TaskCompletionSource<ValueSet>[] all;
            lock (_sync)
            {
                all = new TaskCompletionSource<ValueSet>[_pending.Count];
                _pending.Values.CopyTo(all, 0);
                _pending.Clear();
            }
            foreach (var source in all)
            {
                source.TrySetException(error);
            }
        }

        private TaskCompletionSource<ValueSet> Take(int id)
        {
            lock (_sync)
            {
                if (_pending.TryGetValue(id, out var source))
                {
                    _pending.Remove(id);
                    return source;
                }
                return null;
            }
        }
    }
}
