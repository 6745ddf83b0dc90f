using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Brimerix.WebPhoneClient;
using Brimerix.WebPhoneClient.Di;
using Castle.MicroKernel.Registration;
using FrontEnd;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace WebPhoneClient.Tests
{
    /// <summary>
    /// Plays the packaged front end: serves the app services that the program opens, keeps the
    /// front end's end of each connection, and collects what the program sends on them. The
    /// program is joined as it joins itself, by ClassContainer.Register.
    /// </summary>
    public sealed class FrontEndPlayer : IDisposable
    {
        public const string Main = "brimerix.WebPhone.pipeappservice";
        public const string LifeCycle = "brimerix.WebPhone.lcappservice";
        public const string Background = "brimerix.WebPhone.bgappservice";
        public const string StartTrigger = "brimerix.WebPhone.starttrigger";
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        private readonly ConcurrentDictionary<string, AppServiceConnection> _connections = new ConcurrentDictionary<string, AppServiceConnection>();
        private readonly BlockingCollection<Tuple<string, ValueSet>> _received = new BlockingCollection<Tuple<string, ValueSet>>();

        /// <param name="extra">Installers run after the program's own, e.g. for a double of a WPF-bound component.</param>
        public FrontEndPlayer(params IWindsorInstaller[] extra)
        {
            foreach (var service in new[] { Main, LifeCycle, Background, StartTrigger })
            {
                PackagedFrontEnd.RegisterAppService(service, details => Accept(service, details.AppServiceConnection));
            }
            while (PackagedFrontEnd.Launches.TryDequeue(out _))
            {
            }
            ClassContainer.Register(extra);
        }

        /// <summary>The front end's answer to each message the program sends; none by default.</summary>
        public Func<string, ValueSet, ValueSet> Answer { get; set; } = (service, message) => null;

        public T Resolve<T>() => ClassContainer.Instance().Resolve<T>();

        public T Resolve<T>(string key) => ClassContainer.Instance().Resolve<T>(key);

        public bool IsOpen(string service) => _connections.ContainsKey(service);

        /// <summary>Opens the main pipe as the program does for a front end in the foreground.</summary>
        public async Task OpenMain()
        {
            await Resolve<UwpAppServiceController>().CreateAppService(true);
            await Resolve<Brimerix.Ipc.IIpcConnectableDuplexPipe>().WaitForConnection().TimeoutAfterWait();
        }

        public Task OpenLifeCycle() => Resolve<LifeCycleAppServiceController>().CreateAppService();

        /// <summary>Sends a message from the front end and returns the program's reply.</summary>
        public async Task<ValueSet> Send(ValueSet message, string service = Main)
        {
            var reply = await _connections[service].SendMessageAsync(message).TimeoutAfterWait();
            return reply.Message;
        }

        public Task<ValueSet> Call(string className, string function, ValueSet message = null, string service = Main)
        {
            message = message ?? new ValueSet();
            message["class"] = className;
            message["function"] = function;
            return Send(message, service);
        }

        /// <summary>True when the program gives no reply within a short time.</summary>
        public async Task<bool> NoReplyTo(ValueSet message, string service = Main)
        {
            var reply = _connections[service].SendMessageAsync(message);
            return await Task.WhenAny(reply, Task.Delay(500)) != reply;
        }

        /// <summary>The next message the program sends that matches; fails after a while.</summary>
        public ValueSet Next(Func<ValueSet, bool> match, string service = Main)
        {
            while (_received.TryTake(out var item, Wait))
            {
                if (item.Item1 == service && match(item.Item2))
                {
                    return item.Item2;
                }
            }
            throw new TimeoutException("The program sent no such message");
        }

        public ValueSet NextEvent(string className, string eventName, string service = Main)
        {
            return Next(m => Equals(m["class"], className) && m.ContainsKey("event") && Equals(m["event"], eventName), service);
        }

        /// <summary>The front end closes its end of a connection.</summary>
        public void Close(string service)
        {
            if (_connections.TryRemove(service, out var connection))
            {
                connection.Dispose();
            }
        }

        public void Dispose()
        {
            ClassContainer.Unregister();
            foreach (var service in new[] { Main, LifeCycle, Background, StartTrigger })
            {
                PackagedFrontEnd.UnregisterAppService(service);
                Close(service);
            }
        }

        private void Accept(string service, AppServiceConnection connection)
        {
            _connections[service] = connection;
            connection.ServiceClosed += (sender, args) => _connections.TryRemove(service, out _);
            connection.RequestReceived += (sender, args) =>
            {
                _received.Add(Tuple.Create(service, args.Request.Message));
                var answer = Answer(service, args.Request.Message);
                if (answer != null)
                {
                    args.Request.SendResponseAsync(answer);
                }
            };
        }
    }

    internal static class WaitExtensions
    {
        public static Task TimeoutAfterWait(this Task task) => Brimerix.Tasks.TaskExtensions.TimeoutAfter(task, FrontEndPlayer.Wait);

        public static Task<T> TimeoutAfterWait<T>(this Task<T> task) => Brimerix.Tasks.TaskExtensions.TimeoutAfter(task, FrontEndPlayer.Wait);
    }
}
