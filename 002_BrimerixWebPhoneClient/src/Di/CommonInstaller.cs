/*
 * Registers the app's shared services in a Castle Windsor container, all under Windsor's default
 * singleton lifestyle since none sets another. Interfaces are mapped to implementations where
 * callers depend on abstractions. Three components have constructor dependencies pinned to named
 * registrations using keys from ObjectNames. The container itself is exposed through an
 * IClassFactory so other code can resolve objects later.
 */
using Castle.Windsor;
using Castle.MicroKernel.Registration;
using Brimerix.DI;
using Brimerix.Factory;
using Brimerix.WebPhoneClient.Input;
using Brimerix.Ipc;
using Brimerix.Win32;
using Castle.MicroKernel.Context;
using Brimerix.WebPhoneClient.SysEvents;
using System.IO.Pipes;
using Brimerix.WebPhoneClient.Win32SystemInformation;
using Castle.MicroKernel.SubSystems.Configuration;

namespace Brimerix.WebPhoneClient.Di
{
    public class CommonInstaller : IWindsorInstaller
    {
        /// <summary>
        /// Each Register call names the component after its implementation type, and registering
        /// the same type twice, here or in another installer, makes Windsor throw.
        /// </summary>
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // Register Windows API
            ClassFactory classFactory = new ClassFactory(container);
            // The factory method returns the single ClassFactory built above every time, so every
            // IClassFactory consumer shares one wrapper over this same container.
            container.Register(Component.For<IClassFactory>().UsingFactoryMethod(
                (kernel, context) => { return classFactory; }));

            container.Register(Component.For<IWindowsApi>().ImplementedBy<WindowsApi>());
            container.Register(Component.For<IScreenApi>().ImplementedBy<ScreenApi>());

            container.Register(Component.For<WindowUtils>());
            container.Register(Component.For<ServiceController>());

            container.Register(Component.For<UwpProcessRestarter>());
            container.Register(Component.For<UwpAppServiceController>());

            container.Register(Component.For<TrayIcon.ITrayIconMediator>().ImplementedBy<TrayIcon.TrayIconMediator>());
            container.Register(Component.For<TrayIcon.TrayIconManager>());

            container.Register(Component.For<SystemEventSender>());

            container.Register(Component.For<AudioStateSender>());
            container.Register(Component.For<Handsfree.CallUiManager>());
            container.Register(Component.For<Handsfree.CallInfoProxy>());
            container.Register(Component.For<ClipboardController>());

            container.Register(Component.For<FeatureMonitorIpcHandler>());
            container.Register(Component.For<DriverIpcHandler>());
            container.Register(Component.For<SystemSleepMessageHandler>());
            container.Register(Component.For<FocusAssist>());
            container.Register(Component.For<WindowToForeground.WindowToForegroundHandler>());
            container.Register(Component.For<Log.LogLevelUpdater>());

            container.Register(Component.For<Win32SystemInformationIpcHandler>());
            container.Register(Component.For<IddServiceState>());
            container.Register(Component.For<RegistryUtils.RegistryReaderProxy>());
            container.Register(Component.For<AppThemeController>());
            container.Register(Component.For<UI.ThemeChanger>());
            container.Register(Component.For<ConnectivityProxy>());
            container.Register(Component.For<Brimerix.Os.WindowController>());
            container.Register(Component.For<CommandLine.CmdLineHandler>());
            container.Register(Component.For<UI.FgBgModeProvider>());
            // DependsOn makes the IIpcConnectableDuplexPipe parameter come from the component
            // registered under the lifecycle async pipe key, and resolution fails unless a
            // component with that name exists.
            container.Register(Component.For<Utils.IpcUtilsHandler>().DependsOn(
                Dependency.OnComponent(typeof(IIpcConnectableDuplexPipe), ObjectNames.LifeCycleAsyncPipe)
                ));
            // Uses the same named pipe registration as IpcUtilsHandler above.
            container.Register(Component.For<UwpTerminator>().DependsOn(
                Dependency.OnComponent(typeof(IIpcConnectableDuplexPipe), ObjectNames.LifeCycleAsyncPipe)
                ));
            // Both the pipe and its AppServiceCreator are chosen by name, so this controller gets
            // the lifecycle app service pair instead of whichever IAppServicePipe or creator
            // Windsor would pick by default.
            container.Register(Component.For<LifeCycleAppServiceController>().DependsOn(
                    Dependency.OnComponent(typeof(AppService.IAppServicePipe), ObjectNames.LifeCycleAppService),
                    Dependency.OnComponent(typeof(AppService.AppServiceCreator), ObjectNames.LifeCycleAppServiceCreator)));
        }
    }
}
