/*
 * Registers the hotspot plugin's components in Windsor, including a bridge that satisfies the
 * Microsoft.Extensions.Logging logger interface and the concrete ICPS API client behind its
 * interface alias.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Brimerix.WebPhoneClient.Plugins.Hotspot;
using Intel.PubSub.concrete;
using Brimerix.UiCommon;
using Microsoft.Extensions.Logging;
using Brimerix.WebPhoneClient.Plugins;
using IcpsClient = ICPSClient.IIcpsClient;

using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Brimerix.WebPhoneClient.Di
{
    public class HotspotInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, Castle.MicroKernel.SubSystems.Configuration.IConfigurationStore store)
        {
            container.Register(Component.For<NotificationPubsub>());
            container.Register(Component.For<HotspotMgr>());
            container.Register(Component.For<HotspotICPSProxy>());
            container.Register(Component.For<WlanProfilesProxy>());
            // Any component asking for the Microsoft.Extensions.Logging ILogger receives
            // LoggerBridge; the using alias resolves the name to that interface.
            container.Register(Component.For<ILogger>().ImplementedBy<LoggerBridge>());
            container.Register(Component.For<IcpsClient>().ImplementedBy<ICPSClient.IcpsApiClient>());
        }
    }
}
