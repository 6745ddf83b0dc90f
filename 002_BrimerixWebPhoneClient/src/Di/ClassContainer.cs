/*
 * Holds one process-wide Windsor container. Register builds it once from the fixed installers plus
 * any extras, Instance hands it out, and Unregister disposes it so a later Register starts fresh.
 */
namespace Brimerix.WebPhoneClient.Di
{
    using Brimerix.UiCommon;
    using Castle.MicroKernel.Registration;
    using Castle.Windsor;
    using Castle.MicroKernel.SubSystems.Configuration;

    public class ClassContainer
    {
        private static IWindsorContainer _container;

        public static void Register(IWindsorInstaller[] additionalInstallers = null)
        {
            Logger.LogFunction();

            // While a container exists, repeat calls do nothing and their additionalInstallers are
            // ignored.
            if (_container == null)
            {
                Logger.Log("Creating IoC container");
                _container = new WindsorContainer();
                _container.Install(new CommonInstaller());
                _container.Install(new AppServiceInstaller());
                _container.Install(new InputInstaller());
                _container.Install(new MagicMoveInstaller());
                _container.Install(new HotspotInstaller());

                if (additionalInstallers != null)
                {
                    foreach (var installer in additionalInstallers)
                    {
                        _container.Install(installer);
                    }
                }
            }
        }

        public static void Unregister()
        {
            Logger.LogFunction();
            if (_container != null)
            {
                Logger.Log("Disposing IoC container");
                _container.Dispose();
                // Clearing the field makes Instance return null and lets the next Register build a
                // new container.
                _container = null;
            }
        }

        /// <summary>
        /// Returns null before Register and after Unregister.
        /// </summary>
        public static IWindsorContainer Instance() => _container;
    }
}
