// Stand-in for Windows' own app model (Windows.ApplicationModel, WinRT): the running package's
// identity, app information and app-service connections. The package and its app services belong
// to the packaged front end, played here by FrontEnd.PackagedFrontEnd: a connection opens to an
// app service that the front end registered, inside this process.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using FrontEnd;

namespace Windows.ApplicationModel
{
    public sealed class PackageId
    {
        public string FamilyName => PackagedFrontEnd.FamilyName;
    }

    public sealed class Package
    {
        private Package()
        {
        }

        /// <summary>
        /// Always gives this package, unlike Windows, where Package.Current throws
        /// InvalidOperationException in a process without package identity.
        /// </summary>
        public static Package Current { get; } = new Package();

        public PackageId Id { get; } = new PackageId();
    }

    public sealed class AppInfo
    {
        internal AppInfo(string packageFamilyName)
        {
            PackageFamilyName = packageFamilyName;
        }

        public string PackageFamilyName { get; }
    }
}

namespace Windows.ApplicationModel.AppService
{
    public enum AppServiceConnectionStatus
    {
        Success,
        AppNotInstalled,
        AppUnavailable,
        AppServiceUnavailable,
        Unknown
    }

    public enum AppServiceResponseStatus
    {
        Success,
        Failure,
        ResourceLimitsExceeded,
        Unknown
    }

    public enum AppServiceClosedStatus
    {
        Completed,
        Canceled,
        ResourceLimitsExceeded,
        Unknown
    }

    public sealed class AppServiceResponse
    {
        internal AppServiceResponse(AppServiceResponseStatus status, ValueSet message)
        {
            Status = status;
            Message = message;
        }

        public AppServiceResponseStatus Status { get; }
        public ValueSet Message { get; }
    }

    public sealed class AppServiceDeferral
    {
        private readonly AppServiceRequest _request;

        internal AppServiceDeferral(AppServiceRequest request)
        {
            _request = request;
        }

        public void Complete() => _request.Finish(null);
    }

    public sealed class AppServiceRequest
    {
        private readonly TaskCompletionSource<ValueSet> _reply =
            new TaskCompletionSource<ValueSet>(TaskCreationOptions.RunContinuationsAsynchronously);
        private int _deferrals;

        internal AppServiceRequest(ValueSet message)
        {
            Message = message;
        }

        public ValueSet Message { get; }

        /// <summary>Completes with the reply; null when none was given.</summary>
        internal Task<ValueSet> Reply => _reply.Task;

        public Task<AppServiceResponseStatus> SendResponseAsync(ValueSet message)
        {
            return Task.FromResult(Finish(message ?? new ValueSet())
                ? AppServiceResponseStatus.Success
                : AppServiceResponseStatus.Failure);
        }

        internal AppServiceDeferral TakeDeferral()
        {
            Interlocked.Increment(ref _deferrals);
            return new AppServiceDeferral(this);
        }

        /// <summary>Once the receiving handler has returned, a request it did not defer is over.</summary>
        internal void HandlerReturned()
        {
            if (Volatile.Read(ref _deferrals) == 0)
            {
                Finish(null);
            }
        }

        internal bool Finish(ValueSet reply) => _reply.TrySetResult(reply);
    }

    public sealed class AppServiceRequestReceivedEventArgs : EventArgs
    {
        internal AppServiceRequestReceivedEventArgs(AppServiceRequest request)
        {
            Request = request;
        }

        public AppServiceRequest Request { get; }

        public AppServiceDeferral GetDeferral() => Request.TakeDeferral();
    }

    public sealed class AppServiceClosedEventArgs : EventArgs
    {
        internal AppServiceClosedEventArgs(AppServiceClosedStatus status)
        {
            Status = status;
        }

        public AppServiceClosedStatus Status { get; }
    }

    public sealed class AppServiceTriggerDetails
    {
        internal AppServiceTriggerDetails(string name, string callerPackageFamilyName, AppServiceConnection connection)
        {
            Name = name;
            CallerPackageFamilyName = callerPackageFamilyName;
            AppServiceConnection = connection;
        }

        public string Name { get; }
        public string CallerPackageFamilyName { get; }
        public AppServiceConnection AppServiceConnection { get; }
    }

    /// <summary>
    /// One end of a connection to an app service. A message sent on one end raises
    /// RequestReceived on the other and completes with its reply; disposing either end closes
    /// both and raises ServiceClosed on the other.
    /// </summary>
    public sealed class AppServiceConnection : IDisposable
    {
        private readonly object _sync = new object();
        private readonly List<AppServiceRequest> _pending = new List<AppServiceRequest>();
        private AppServiceConnection _peer;

        public string AppServiceName { get; set; }
        public string PackageFamilyName { get; set; }

        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;
        public event TypedEventHandler<AppServiceConnection, AppServiceClosedEventArgs> ServiceClosed;

        public Task<AppServiceConnectionStatus> OpenAsync()
        {
            var listener = PackagedFrontEnd.FindAppService(PackageFamilyName, AppServiceName);
            if (listener == null)
            {
                return Task.FromResult(AppServiceConnectionStatus.AppServiceUnavailable);
            }
            var other = new AppServiceConnection { AppServiceName = AppServiceName, PackageFamilyName = PackageFamilyName };
            lock (_sync)
            {
                _peer = other;
                other._peer = this;
            }
            listener(new AppServiceTriggerDetails(AppServiceName, PackageFamilyName, other));
            return Task.FromResult(AppServiceConnectionStatus.Success);
        }

        public async Task<AppServiceResponse> SendMessageAsync(ValueSet message)
        {
            var request = new AppServiceRequest(message);
            AppServiceConnection peer;
            lock (_sync)
            {
                peer = _peer;
                if (peer == null)
                {
                    return new AppServiceResponse(AppServiceResponseStatus.Failure, null);
                }
                _pending.Add(request);
            }
            _ = Task.Run(() =>
            {
                try
                {
                    peer.RequestReceived?.Invoke(peer, new AppServiceRequestReceivedEventArgs(request));
                }
                finally
                {
                    request.HandlerReturned();
                }
            });
            ValueSet reply = await request.Reply;
            bool closed;
            lock (_sync)
            {
                _pending.Remove(request);
                closed = _peer == null;
            }
            return closed && reply == null
                ? new AppServiceResponse(AppServiceResponseStatus.Failure, null)
                : new AppServiceResponse(AppServiceResponseStatus.Success, reply ?? new ValueSet());
        }

        public void Dispose()
        {
            AppServiceConnection peer;
            lock (_sync)
            {
                peer = _peer;
                _peer = null;
            }
            if (peer == null)
            {
                return;
            }
            lock (peer._sync)
            {
                peer._peer = null;
            }
            FailPending();
            peer.FailPending();
            Task.Run(() => peer.ServiceClosed?.Invoke(peer, new AppServiceClosedEventArgs(AppServiceClosedStatus.Completed)));
        }

        private void FailPending()
        {
            AppServiceRequest[] pending;
            lock (_sync)
            {
                pending = _pending.ToArray();
            }
            foreach (var request in pending)
            {
                request.Finish(null);
            }
        }
    }
}
