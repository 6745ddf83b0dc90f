/*
 * Routes IPC messages from a duplex pipe to a subclass: each received message goes through
 * HandleMessage, which drops any whose "class" string is missing or differs from the name given at
 * construction, and otherwise calls HandleMessageImpl. Exceptions thrown while handling are caught
 * and logged rather than rethrown.
 */
namespace Brimerix.AppService
{
    using System;
    using System.Threading.Tasks;
    using Brimerix.Collections;
    using Brimerix.Ipc;
    using Brimerix.UiCommon;
    using Windows.Foundation.Collections;

    /// <summary>
    /// Exposes ModuleMessages as AppService IPC messages
    /// </summary>
    public abstract class BaseAppServiceMessageHandler : IAppServiceMessageHandler
    {
        private readonly string _className;

        /// <summary>
        /// Subscribes at once, so a message can arrive before a derived constructor's body has run.
        /// </summary>
        public BaseAppServiceMessageHandler(IIpcConnectableDuplexPipe pipe, string className)
        {
            _className = className;

            pipe.MessageReceived
            += async (message, response) =>
            {
                try
                {
                    await HandleMessage(message, response);
                }
                catch (Exception e)
                {
                    Logger.Log(level_enum.Error, $"Error=${e}");
                }
            };
        }

        public async Task HandleMessage(ValueSet message, Func<ValueSet, Task> response)
        {
            if (!message.TryGetValueTyped("class", out string className) ||
                _className != className)
            {
                return;
            }

            await HandleMessageImpl(message, response);
        }

        /// <summary>
        /// Replies to a message whose function or arguments are missing or not understood.
        /// </summary>
        protected Task HandleInvalidInput(Func<ValueSet, Task> response)
        {
            // The reply's "result" is the string "InvalidInput" rather than a number.
            return response(new ValueSet { { "result", "InvalidInput" } });
        }

        protected abstract Task HandleMessageImpl(ValueSet message, Func<ValueSet, Task> response);
    }
}
