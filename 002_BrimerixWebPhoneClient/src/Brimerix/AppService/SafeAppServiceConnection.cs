using System;
using System.Threading.Tasks;
using Brimerix.Errors;
using Brimerix.UiCommon;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace Brimerix.AppService
{
    /// <summary>
    /// Holds at most one app-service connection: sends on it, reports its requests and its
    /// closing, and closes it without letting a failure escape.
    /// </summary>
    public class SafeAppServiceConnection
    {
        private readonly object _sync = new object();
        private AppServiceConnection _connection;

        public event Action<AppServiceRequestReceivedEventArgs> RequestReceived;
        public event Action Closed;

        public bool IsOpen => _connection != null;

        public void Attach(AppServiceConnection connection)
        {
            lock (_sync)
            {
                _connection = connection;
                connection.RequestReceived += OnRequestReceived;
                connection.ServiceClosed += OnServiceClosed;
            }
        }

        /// <summary>
        /// Closes the held connection; false when there was none.
        /// </summary>
        public bool Release()
        {
            AppServiceConnection connection;
            lock (_sync)
            {
                connection = _connection;
                _connection = null;
            }
            if (connection == null)
            {
                return false;
            }
            connection.RequestReceived -= OnRequestReceived;
            connection.ServiceClosed -= OnServiceClosed;
            try
            {
                connection.Dispose();
            }
            catch (Exception e)
            {
                Logger.Error($"dispose failed: {e.ToStringNoStack()}");
            }
            return true;
        }

        /// <summary>
        /// The peer's reply; throws when there is no connection or the message was not delivered.
        /// </summary>
        public async Task<ValueSet> SendMessageAsync(ValueSet message)
        {
            var connection = _connection ?? throw new InvalidOperationException("No app service connection");
            AppServiceResponse response = await connection.SendMessageAsync(message);
            if (response.Status != AppServiceResponseStatus.Success)
            {
                throw new InvalidOperationException($"Sending failed: {response.Status}");
            }
            return response.Message;
        }

        private void OnRequestReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
        {
            RequestReceived?.Invoke(args);
        }

        private void OnServiceClosed(AppServiceConnection sender, AppServiceClosedEventArgs args)
        {
            Logger.Log($"status={args.Status}");
            if (_connection == sender)
            {
                Closed?.Invoke();
            }
        }
    }
}
