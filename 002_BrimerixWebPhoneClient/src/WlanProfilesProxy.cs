using Brimerix;
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.Ipc;
using Brimerix.UiCommon;
using System;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace Brimerix.WebPhoneClient
{
	// This class implements the app service message handler for the 'WlanProfilesProxy' app service.

	// The response for the given SSID (profile) holds:
	// 1 - 'Exists'      - whether the profile exists
	// 2 - 'AutoConnect' - whether 'AutoConnect' is enabled in the given profile

	class WlanProfilesProxy : BaseAppServiceMessageHandler
	{
		public WlanProfilesProxy(IIpcConnectableDuplexPipe pipe)
			: base(pipe, "WlanProfiles")
		{
		}

		protected override async Task HandleMessageImpl(ValueSet message,
					Func<ValueSet, Task> response)
		{
			Logger.LogFunction();

			// Check the mandatory message argument
			if (!message.TryGetValueTyped("function", out string func))
			{
				Logger.Log(level_enum.Error, "Error: missing function definition");
				await response(new ValueSet());
				return;
			}

			// The function name is not checked, so any function returns the profile state; a
			// missing "Ssid" leaves ssid null and it is passed on as is.
			message.TryGetValueTyped("Ssid", out string ssid);
			Logger.Log($"WlanProfilesProxy function={func} {ssid}");

			bool isExists = WlanProfiles.WlanProfiles.IsProfileExists(ssid);
			bool isAutoConnect = WlanProfiles.WlanProfiles.IsAutoConnect(ssid);
			// "result" is always "Success" here; the two flags carry the actual answer.
			var valueSet = new ValueSet
			{ 
				{ "result", "Success" },
				{ "Exists", isExists },
				{ "AutoConnect", isAutoConnect }
			};
			await response(valueSet);			
		}
	}
}
