using System;
using System.Linq;
using System.Threading.Tasks;
using Brimerix.UiCommon;
using MagicMoveLogic;
using Brimerix.PluginInterfaces;
using Brimerix.WebPhoneClient.UI;
using Brimerix.WebPhoneClient.Di;

namespace Brimerix.WebPhoneClient.CommandLine
{
    /// <summary>
    /// Maps one launch argument to quitting, a UI mode change or a gesture command.
    /// </summary>
    public class CmdLineHandler
    {
        public Action<bool> OnQuitCommand;
        private FgBgModeProvider _modeProvider;

        public CmdLineHandler(FgBgModeProvider modeProvider)
        {
            _modeProvider = modeProvider;
        }

        /// <summary>
        /// arguments and propagation
        /// </summary>
        public async Task Handle(string arg)
        {
            Logger.Log("arg=" + arg);
            switch (arg)
            {
                case "/quit":
                    Logger.Log("Got the command line to quit");
                    OnQuitCommand?.Invoke(true);
                    break;
                case "/preinstall":
                    Logger.Log("Run UWP process with /preinstall flag");
                    // The packaged process is started with the same flag, then this process asks
                    // to quit.
                    UwpProcessController.CreateProcess("/preinstall");
                    OnQuitCommand?.Invoke(true);
                    break;

                case "/startup":
                    Logger.Log("Launching from BG service");
                    _modeProvider.Mode = FgBgModeProvider.UiMode.Background;
                    break;
                case "/normal":
                    Logger.Log("Launching from UWP");
                    _modeProvider.Mode = FgBgModeProvider.UiMode.Foreground;
                    break;
                default:
                    if (await HandlePluginCommand(arg)) { break; }
                    Logger.Log("Unknown command so quit");
                    OnQuitCommand?.Invoke(true);
                    break;

            }
        }

        /// <summary>
        /// Returns true only when the verifier accepts the lowercased plugin name and value; null
        /// parts stay null and go to the verifier as they are.
        /// </summary>
        private async Task<bool> HandlePluginCommand(string arg)
        {
            PluginCommandParser pluginCmd = new PluginCommandParser(arg);
            string sender = pluginCmd.PluginName?.ToLower();
            string command = pluginCmd.PluginValue?.ToLower();
            var verifier = ClassContainer.Instance().Resolve<MagicMoveCommandVerifier>();
            if (verifier.Verify(sender, command))
            {
                // The mode is captured before handling, since the handler may change it and the
                // second pass must use the original mode.
                var oldUiMode = _modeProvider.Mode;
                Logger.Log($"UIMode={oldUiMode}");
                HandleMagicMoveCommand(oldUiMode);
                if (oldUiMode == FgBgModeProvider.UiMode.FromForeground)
                {
                    // Might be a special case where user clicked gesture and also closed the app by MM button
                    // this might introduce a high latency and we do not want that, so we just wait a bit
                    Logger.Log("Waiting a bit before running again, for switching from FG to BG cases. MM window might have opened and closed");
                    // Two seconds gives a window that opened and closed during the switch time to
                    // settle; the command is then handled a second time.
                    await Task.Delay(2000);

                    Logger.Log("Waiting done");

                    HandleMagicMoveCommand(oldUiMode);
                }
                return true;
            }
            return false;
        }

        private void HandleMagicMoveCommand(FgBgModeProvider.UiMode mode)
        {
            Logger.Log($"old uiMode={mode}, new uiMode={_modeProvider.Mode}");
            var handler = ClassContainer.Instance().Resolve<MagicMoveCommandHandler>();
            // There is an edge case in which we should start MM UI even if MM is switch off.
            // This occurrs when BG enters FG mode in case of preintall command from AUA or shortcut.
            handler.Handle(UwpProcessController.UWP_PROCESS_NAME, _modeProvider.IsForeground && _modeProvider.Connected);
        }
    }
}
