using System;
using System.Threading;
using System.Threading.Tasks;
using Brimerix.Threading;
using Brimerix.UiCommon;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace Brimerix.AppService
{
    /// <summary>
    /// A duplex pipe over an app-service connection: the connection's requests become
    /// MessageReceived with a callback that replies to them, and its association and closing
    /// become ConnectionStateChanged. Both events are raised through MainThreadDispatcher.
    /// </summary>
    public class AppServicePipe : IAppServicePipe
    {
        /// <summary>
        /// A request that no handler answers is let go after this long.
        /// </summary>
        private static readonly TimeSpan ReplyTimeout = TimeSpan.FromSeconds(30);

        private readonly SafeAppServiceConnection _connection;
        private readonly object _sync = new object();
        private TaskCompletionSource<bool> _connected = NewSource();
        private TaskCompletionSource<bool> _disconnected = NewSource();
        private string _serviceName;

        public AppServicePipe(SafeAppServiceConnection connection)
        {
            _connection = connection;
            _connection.RequestReceived += OnRequestReceived;
            _connection.Closed += ReleaseConnection;
            _disconnected.SetResult(true);
        }

        public event Action<ValueSet, Func<ValueSet, Task>> MessageReceived;
        public event Action<bool> ConnectionStateChanged;

        public bool IsConnected => _connection.IsOpen;

        public void AssociateConnection(AppServiceConnection connection, string serviceName)
        {
            Logger.Log($"serviceName={serviceName}");
            _serviceName = serviceName;
            _connection.Attach(connection);
            SetConnected(true);
        }

        public void ReleaseConnection()
        {
            if (_connection.Release())
            {
                Logger.Log($"released {_serviceName}");
                SetConnected(false);
            }
        }

        public Task SendMessage(ValueSet message) => _connection.SendMessageAsync(message);

        public Task<ValueSet> SendMessageWithResult(ValueSet message) => _connection.SendMessageAsync(message);

        public Task WaitForConnection(CancellationToken cancellationToken = default)
        {
            lock (_sync)
            {
                return WaitFor(_connected.Task, cancellationToken);
            }
        }

        public Task WaitForDisconnection(CancellationToken cancellationToken = default)
        {
            lock (_sync)
            {
                return WaitFor(_disconnected.Task, cancellationToken);
            }
        }

        private void SetConnected(bool connected)
        {
            lock (_sync)
            {
                if (connected)
                {
                    _connected.TrySetResult(true);
                    _disconnected = NewSource();
                }
                else
                {
                    _disconnected.TrySetResult(true);
                    _connected = NewSource();
                }
            }
            MainThreadDispatcher.InvokeAsync(() => ConnectionStateChanged?.Invoke(connected));
        }

        private void OnRequestReceived(AppServiceRequestReceivedEventArgs args)
        {
            var deferral = args.GetDeferral();
            int answered = 0;
            Func<ValueSet, Task> response = async reply =>
            {
                if (Interlocked.Exchange(ref answered, 1) == 1)
                {
                    return;
                }
                await args.Request.SendResponseAsync(reply);
                deferral.Complete();
            };
            Task.Delay(ReplyTimeout).ContinueWith(_ =>
            {
                if (Interlocked.Exchange(ref answered, 1) == 0)
                {
                    deferral.Complete();
                }
            });
            MainThreadDispatcher.InvokeAsync(() => MessageReceived?.Invoke(args.Request.Message, response));
        }

        private static TaskCompletionSource<bool> NewSource()
        {
            return new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        private static async Task WaitFor(Task state, CancellationToken cancellationToken)
        {
            var cancelled = new TaskCompletionSource<bool>();
            using (cancellationToken.Register(() => cancelled.TrySetCanceled()))
            {
                await await Task.WhenAny(state, cancelled.Task);
            }
        }
    }
}
