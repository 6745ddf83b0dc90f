/*
 * Responds to taps from the injected trigger by starting MagicMove. A settings flag is checked
 * first, and analytics are recorded. In foreground mode the MagicMove window opens in this
 * process. Otherwise a process is launched with the verifier's protocol URI.
 */
using MagicMove.Services;
using MagicMoveLogic;
using MagicMoveLogic.Triggers;
using Brimerix.Factory;
using Brimerix.Os;
using Brimerix.UiCommon;
using Brimerix.WebPhoneClient.UI;

namespace Brimerix.WebPhoneClient.Plugins
{
    public class MagicTapHandler
    {
        private readonly IClassFactory _factory;
        private readonly FgBgModeProvider _modeProvider;

        public MagicTapHandler(IClassFactory factory, FgBgModeProvider modeProvider, IMagicMoveTrigger trigger)
        {
            _factory = factory;
            _modeProvider = modeProvider;

            // Subscribing in the constructor makes the handler live as soon as the object exists,
            // and every later tap runs it.
            trigger.TapTriggered += Trigger_TapTriggered;
        }

        /// <summary>
        /// Tap on device, lets start MM
        /// </summary>
        private void Trigger_TapTriggered()
        {
            Logger.LogFunction();
            // When the flag is off, the tap only logs a warning: no analytics are recorded and no
            // UI or process starts.
            if (!SettingsService.IsTapAllowed)
            {
                Logger.Log(level_enum.Warning, "Not allowed to use MagicTap");
                return;
            }

            var mm = _factory.Resolve<MagicMoveUiManager>();

            Analytics.Instance.TapActivated();

            // The tag "magicTap" is passed to ShowUI. The background branch does not use the
            // resolved UI manager.
            if (_modeProvider.IsForeground)
            {
                Logger.Log("We are in FG mode and MagicMove is allowed, so just open MM window");
                mm.ShowUI("magicTap");
            }
            else
            {
                Logger.Log("Running UWP with protocol");
                //  Uwp app
                OsUtils.CreateProcessWithProtocol(_factory.Resolve<MagicMoveCommandVerifier>().PLUGIN_MAGICMOVE_URI);
            }
        }
    }
}
