/*
 * Serves "GetDataFromRegistry" requests from the pipe, where param1 names the root hive and param2
 * the key path below it. RegistryRootKeyProvider resolves the hive and RegistryKeyReader reads the
 * key tree. The reply carries "result" and, on success, the tree as JSON in param1. Missing
 * parameters or any other function go to the base class's HandleInvalidInput.
 */
using Newtonsoft.Json;
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.Ipc;
using Brimerix.UiCommon;
using Brimerix.WebPhoneClient.RegistryUtils;
using System;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace Brimerix.WebPhoneClient.RegistryUtils
{
    public class RegistryReaderProxy : BaseAppServiceMessageHandler
    {
        public RegistryReaderProxy(IIpcConnectableDuplexPipe pipe)
                : base(pipe, "RegistryReader") {
            Logger.LogFunction();
        }

        protected override async Task HandleMessageImpl(ValueSet message, Func<ValueSet, Task> response) {
            Logger.LogFunction();
            string function;
            if (!ValueSetUtilities.TryGetValueTyped(message, "function", out function)) {
                Logger.LogWarning("Warning: Function value not found");
                await HandleInvalidInput(response);
                return;
            }

            if (function == "GetDataFromRegistry") {
                await HandleGetRegistryKeyData(message, response);
            } else {
                await HandleInvalidInput(response);
            }
        }

        private async Task HandleGetRegistryKeyData(ValueSet message, Func<ValueSet, Task> response) {
            string rootKeyName;
            string keyPath;

            if (!ValueSetUtilities.TryGetValueTyped(message, "param1", out rootKeyName) ||
                !ValueSetUtilities.TryGetValueTyped(message, "param2", out keyPath)) {
                await HandleInvalidInput(response);
                return;
            }

            Logger.Log("KeyPath=" + Logger.PII(keyPath));
            // An unrecognised root name throws ArgumentException here, so no result reply is built
            // for it.
            var registryRootKey = RegistryRootKeyProvider.GetRegistryRootKey(rootKeyName);
            var registryKeyData = RegistryKeyReader.GetSubKeyData(registryRootKey, keyPath);
            await HandleResult(registryKeyData, response);
        }

        private async Task HandleResult(ValueSet registryKeyData, Func<ValueSet, Task> response) {
            ValueSet args = new ValueSet();
            // NotFound covers only a key path that does not exist under the hive.
            if (registryKeyData == null)
            {
                args.Add("result", "NotFound");
            }
            else
            {
                args.Add("result", "Success");
                // Json.NET writes the ValueSet as a JSON object, with nested subkeys as nested
                // objects and byte arrays as base64 strings.
                args.Add("param1",JsonConvert.SerializeObject(registryKeyData));
            }
            
            await response(args);
        }
    }
}
