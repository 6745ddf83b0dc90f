/*
 * Registers the MagicMove and MagicTap feature components in Windsor, mapping the gallery plugin,
 * tap sensor trigger, sensor RPC interop and MagicMove trigger to their implementations. The
 * command verifier and handler registered here are what the command-line handler resolves to check
 * and act on plugin commands.
 */
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using MagicMove;
using MagicTap;
using MagicMoveLogic;
using MagicMoveLogic.Triggers;
using Brimerix.WebPhoneClient.Plugins;
using Castle.MicroKernel.SubSystems.Configuration;

namespace Brimerix.WebPhoneClient.Di
{
    public class MagicMoveInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
                container.Register(Component.For<IGalleryPlugin>().ImplementedBy<GalleryHandler>());
                container.Register(Component.For<MagicTapProxy>());
                container.Register(Component.For<ITapSensorTrigger>().ImplementedBy<TapSensorTrigger>());
                container.Register(Component.For<EllipticLabsSensor>());
                container.Register(Component.For<IEllipticLabsRpcInterop>().ImplementedBy<EllipticLabsRpcInteropWrapper>());
                container.Register(Component.For<IMagicMoveTrigger>().ImplementedBy<MagicMoveTriggerHandler>());
                container.Register(Component.For<MagicMoveUiManager>());
                // Singletons by default, so repeated resolves during command handling reuse one
                // verifier and one handler.
                container.Register(Component.For<MagicMoveCommandVerifier>());
                container.Register(Component.For<MagicMoveCommandHandler>());
                container.Register(Component.For<MagicTapHandler>());
            }
        }
}
