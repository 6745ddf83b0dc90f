// Stand-in for the maker's Brimerix.Ipc library: the pipe interfaces the program talks through,
// the pipe that matches replies to requests, the pipe that sends to several, and their helpers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Brimerix.Tasks;
using Windows.Foundation.Collections;

namespace Brimerix.Ipc
{
    public interface IIpcClientPipe
    {
        /// <summary>Throws when the message cannot be sent.</summary>
        Task SendMessage(ValueSet message);

        /// <summary>Completes with the peer's reply.</summary>
        Task<ValueSet> SendMessageWithResult(ValueSet message);
    }

    public interface IIpcDuplexPipe : IIpcClientPipe
    {
        /// <summary>Every message from the peer, with the callback that replies to it.</summary>
        event Action<ValueSet, Func<ValueSet, Task>> MessageReceived;
    }

    public interface IIpcConnectableDuplexPipe : IIpcDuplexPipe
    {
        bool IsConnected { get; }

        event Action<bool> ConnectionStateChanged;

        /// <summary>Completes at once when connected, else on the next connection.</summary>
        Task WaitForConnection(CancellationToken cancellationToken = default);

        /// <summary>Completes at once when disconnected, else on the next disconnection.</summary>
        Task WaitForDisconnection(CancellationToken cancellationToken = default);
    }

    /// <summary>Tags a request with its id and takes the tag off its reply.</summary>
    public class AsyncIpcMessageCoder
    {
        public const string RequestIdKey = "requestId";

        public ValueSet Encode(ValueSet message, int requestId)
        {
            var encoded = new ValueSet();
            foreach (var pair in message)
            {
                encoded.Add(pair.Key, pair.Value);
            }
            encoded[RequestIdKey] = requestId;
            return encoded;
        }

        public ValueSet Decode(ValueSet reply)
        {
            reply?.Remove(RequestIdKey);
            return reply;
        }
    }

    /// <summary>
    /// Wraps a pipe: each request waits in the store under its id until its reply comes, and
    /// every request still waiting fails when the pipe disconnects.
    /// </summary>
    public class AsyncIpcPipe : IIpcConnectableDuplexPipe
    {
        private readonly IIpcConnectableDuplexPipe _pipe;
        private readonly AsyncIpcMessageCoder _coder;
        private readonly PendingTasksStore _pendingTasks;

        public AsyncIpcPipe(IIpcConnectableDuplexPipe pipe, AsyncIpcMessageCoder coder, PendingTasksStore pendingTasks)
        {
            _pipe = pipe;
            _coder = coder;
            _pendingTasks = pendingTasks;
            _pipe.MessageReceived += (message, response) => MessageReceived?.Invoke(message, response);
            _pipe.ConnectionStateChanged += connected =>
            {
                if (!connected)
                {
                    _pendingTasks.FailAll(new InvalidOperationException("The pipe disconnected"));
                }
                ConnectionStateChanged?.Invoke(connected);
            };
        }

        public event Action<ValueSet, Func<ValueSet, Task>> MessageReceived;
        public event Action<bool> ConnectionStateChanged;

        public bool IsConnected => _pipe.IsConnected;

        public Task WaitForConnection(CancellationToken cancellationToken = default) => _pipe.WaitForConnection(cancellationToken);

        public Task WaitForDisconnection(CancellationToken cancellationToken = default) => _pipe.WaitForDisconnection(cancellationToken);

        public Task SendMessage(ValueSet message) => _pipe.SendMessage(message);

        public async Task<ValueSet> SendMessageWithResult(ValueSet message)
        {
            int id = _pendingTasks.Add(out Task<ValueSet> reply);
            try
            {
                _pendingTasks.Complete(id, _coder.Decode(await _pipe.SendMessageWithResult(_coder.Encode(message, id))));
            }
            catch (Exception e)
            {
                _pendingTasks.Fail(id, e);
            }
            return await reply;
        }
    }

    /// <summary>Sends each message to every pipe of its list, as the list stands at the time.</summary>
    public class IpcClientComposite : IIpcClientPipe
    {
        private readonly List<IIpcClientPipe> _pipes;

        public IpcClientComposite(List<IIpcClientPipe> pipes)
        {
            _pipes = pipes;
        }

        /// <summary>Tries every pipe, then throws the first failure.</summary>
        public async Task SendMessage(ValueSet message)
        {
            Exception failure = null;
            foreach (var pipe in _pipes.ToArray())
            {
                try
                {
                    await pipe.SendMessage(message);
                }
                catch (Exception e)
                {
                    failure = failure ?? e;
                }
            }
            if (failure != null)
            {
                throw failure;
            }
        }

        /// <summary>The first reply that a pipe gives.</summary>
        public async Task<ValueSet> SendMessageWithResult(ValueSet message)
        {
            Exception failure = new InvalidOperationException("No pipe to send to");
            foreach (var pipe in _pipes.ToArray())
            {
                try
                {
                    return await pipe.SendMessageWithResult(message);
                }
                catch (Exception e)
                {
                    failure = e;
                }
            }
            throw failure;
        }
    }

    public static class IpcExtensions
    {
        /// <summary>Sends, and only traces a failure: it never throws.</summary>
        public static async Task SendMessageSafe(this IIpcClientPipe pipe, ValueSet message)
        {
            try
            {
                await pipe.SendMessage(message);
            }
            catch (Exception e)
            {
                Trace.WriteLine($"SendMessageSafe failed: {e.GetType().Name}: {e.Message}");
            }
        }

        public static Task SendEvent(this IIpcClientPipe pipe, string className, string eventName)
        {
            return pipe.SendMessageSafe(new ValueSet { { "class", className }, { "event", eventName } });
        }
    }

    public static class MessageBuilder
    {
        public static ValueSet Build(string className, string function)
        {
            return new ValueSet { { "class", className }, { "function", function } };
        }
    }
}
