using System;
using System.Threading.Tasks;
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.Ipc;
using Brimerix.UiCommon;
using Brimerix.WebPhoneClient.UI;
using Windows.Foundation.Collections;


namespace Brimerix.WebPhoneClient
{
    /// <summary>
    /// Handles "ThemeControl" messages; the only function is SetTheme, with the theme name in
    /// param1.
    /// </summary>
    public class AppThemeController: BaseAppServiceMessageHandler
    {
        public AppThemeController(IIpcConnectableDuplexPipe pipe) : base(pipe, "ThemeControl")
        {
        }

        protected override async Task HandleMessageImpl(ValueSet message, Func<ValueSet, Task> response)
        {
            if (!message.TryGetValueTyped<string>("function", out var function))
            {
                await HandleInvalidInput(response);
                return;
            }

            Logger.Log("function=" + function);
            if (function == "SetTheme")
            {
                await HandleSetTheme(message, response);
            }
            else
            {
                Logger.Log(level_enum.Error, "Error: Unknown function: " + function);
                await HandleInvalidInput(response);
            }
        }
        
        private async Task HandleSetTheme(ValueSet message, Func<ValueSet, Task> response)
        {
            if (!message.TryGetValueTyped<string>("param1", out var theme))
            {
                Logger.Log(level_enum.Error, "Error: Expected text definition");
                
                await HandleInvalidInput(response);
                return;
            }

            // Errors from the theme change are turned into an "Error" result, so the caller always
            // gets a reply once the theme parameter is present.
            try
            {
                Logger.Log($"theme={theme}");
                ThemeChanger.SetNewTheme(theme);
                
                ResolveResponse(response, "Success");
            }
            catch (Exception ex)
            {
                Logger.Log(level_enum.Error, $"Failed: {ex}");
                ResolveResponse(response, "Error");
            }
        }

        /// <summary>
        /// The returned Task is not awaited, so a failure while sending the reply is not seen here.
        /// </summary>
        private void ResolveResponse(Func<ValueSet, Task> response, string result)
        {
            var res = new ValueSet { { "result", result } };
            response(res);
        }
    }
}
