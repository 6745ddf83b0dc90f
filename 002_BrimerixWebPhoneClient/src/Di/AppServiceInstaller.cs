/*
 * Registers the IPC and app-service components with a Castle Windsor container and wires several
 * separate pipe chains through named components. Windsor lifestyles default to singleton, so each
 * named AppServicePipe is one shared instance. That instance goes to whichever creator, async
 * wrapper or lifecycle controller binds to it through DependsOn. Only PendingTasksStore and
 * SafeAppServiceConnection are transient.
 */
namespace Brimerix.WebPhoneClient.Di
{
    using Brimerix.AppService;
    using Brimerix.Ipc;
    using Brimerix.Tasks;
    using Castle.MicroKernel.Registration;
    using Castle.Windsor;
    using Castle.MicroKernel.SubSystems.Configuration;

    public class AppServiceInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // IPC CODER
            container.Register(Component.For<AsyncIpcMessageCoder>().ImplementedBy<AsyncIpcMessageCoder>());

            // PENDING TASKS STORE
            container.Register(Component.For<PendingTasksStore>().ImplementedBy<PendingTasksStore>().LifestyleTransient());

            container.Register(Component.For<IAppServicePipe, IIpcDuplexPipe, IIpcConnectableDuplexPipe>().ImplementedBy<AppServicePipe>());
            container.Register(Component.For<AppServiceCreator>().ImplementedBy<AppServiceCreator>());

            // ASYNC IPC SERVICE PIPE
            // INSTANCE USED TO CREATE THE APPSERVICE CONNECTION
            container.Register(Component.For<SafeAppServiceConnection>().ImplementedBy<SafeAppServiceConnection>()
                .LifestyleTransient());
            // IsDefault makes this pipe the one unnamed consumers of the two shared interfaces
            // receive. Without it, the AppServicePipe registered first above would win.
            container.Register(Component.For<IIpcDuplexPipe, IIpcConnectableDuplexPipe>()
                .ImplementedBy<AsyncIpcPipe>().IsDefault());

            // CREATES THE APPSERVICE ON DEMAND
            container.Register(Component.For<IIpcDuplexPipe, IIpcConnectableDuplexPipe, IAppServicePipe>().ImplementedBy<AppServicePipe>().Named("appservice.lifecycle"));
            // This is the lifecycle chain. The async pipe wraps the pipe named
            // appservice.lifecycle, and the creator below binds to that same named pipe, so both
            // act on one instance.
            container.Register(Component.For<IIpcDuplexPipe, IIpcConnectableDuplexPipe>().ImplementedBy<AsyncIpcPipe>().DependsOn(Dependency.OnComponent(typeof(IIpcConnectableDuplexPipe), "appservice.lifecycle")).Named("appservice.lifecycle.async"));
            container.Register(Component.For<AppServiceCreator>().ImplementedBy<AppServiceCreator>().DependsOn(Dependency.OnComponent(typeof(IAppServicePipe), "appservice.lifecycle")).Named("appservice.lifecycle.creator"));
            container.Register(Component.For<IpcPipeProvider>().ImplementedBy<IpcPipeProvider>());
            // This second pipe starts the background task. The creator and
            // BackgroundTaskLifecycleController both bind to it by name, so they share it and
            // never touch the lifecycle pipe.
            container.Register(Component.For<IIpcDuplexPipe, IIpcConnectableDuplexPipe, IAppServicePipe>().ImplementedBy<AppServicePipe>().Named("appservice.startbgtask"));
            container.Register(Component.For<AppServiceCreator>().ImplementedBy<AppServiceCreator>().DependsOn(Dependency.OnComponent(typeof(IAppServicePipe), "appservice.startbgtask")).Named("appservice.startbgtask.creator"));
            container.Register(Component.For<BackgroundTaskLifecycleController>().ImplementedBy<BackgroundTaskLifecycleController>().DependsOn(
                Dependency.OnComponent(typeof(AppServiceCreator), "appservice.startbgtask.creator")).DependsOn(
                Dependency.OnComponent(typeof(IAppServicePipe), "appservice.startbgtask")));
            container.Register(Component.For<BackgroundTaskOrchestrator>().ImplementedBy<BackgroundTaskOrchestrator>());
        }
    }
}
