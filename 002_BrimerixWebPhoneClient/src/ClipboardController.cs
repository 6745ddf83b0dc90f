using System;
using System.Threading.Tasks;
using System.Windows;
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.Ipc;
using Brimerix.UiCommon;
using Windows.Foundation.Collections;


namespace Brimerix.WebPhoneClient
{
    /// <summary>
    /// Handles "Clipboard" messages; CopyText puts the Text value on the clipboard and every path
    /// replies with a result code.
    /// </summary>
    public class ClipboardController: BaseAppServiceMessageHandler
    {
        public ClipboardController(IIpcConnectableDuplexPipe pipe) : base(pipe, "Clipboard")
        {
        }

        /// <summary>
        /// Replies are sent without being awaited, so this method finishes at once.
        /// </summary>
        protected override Task HandleMessageImpl(ValueSet message, Func<ValueSet, Task> response)
        {
            if (!message.TryGetValueTyped<string>("function", out var function))
            {
                ResolveResponse(response, "MissingFunction");
                
                Logger.Log(level_enum.Error, "Error: missing function definition");
                return Task.CompletedTask;
            }

            Logger.Log("function=" + function);
            
            if (function == "CopyText")
            {
                HandleCopyText(message, response);
            }
            else
            {
                Logger.Log(level_enum.Error, "Error: Unknown function: " + function);
                ResolveResponse(response, "UnknownFunction");
            }
            
            return Task.CompletedTask;
        }
        
        private void HandleCopyText(ValueSet message, Func<ValueSet, Task> response)
        {
            if (!message.TryGetValueTyped<string>("Text", out var text))
            {
                Logger.Log(level_enum.Error, "Error: Expected text definition");

                ResolveResponse(response, "MissingTextToCopy");
                return;
            }

            try
            {
                Logger.Log("Text=" + Logger.PII(text));
                // Clipboard.SetText can throw, for example when another process holds the
                // clipboard; that is reported as CopyFailed.
                Clipboard.SetText(text);
                ResolveResponse(response, "Success");
            }
            catch (Exception ex)
            {
                Logger.Log(level_enum.Error, $"Failed: {ex}");
                ResolveResponse(response, "CopyFailed");
            }
        }

        private void ResolveResponse(Func<ValueSet, Task> response, string result)
        {
            var res = new ValueSet { { "result", result } };
            response(res);
        }
    }
}
