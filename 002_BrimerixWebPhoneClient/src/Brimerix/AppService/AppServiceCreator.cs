/*
 * Opens an outbound app service connection to a named service in a given package. On success it
 * hands the connection to a shared pipe and returns without disposing it. On any failure the pipe
 * is left untouched and the connection is disposed. ReleaseAppService asks the pipe to drop
 * whatever connection it currently holds.
 */
using Brimerix.Errors;
using Brimerix.UiCommon;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel.AppService;

namespace Brimerix.AppService
{
    public class AppServiceCreator
    {
        private readonly IAppServicePipe _appServicePipe;

        public AppServiceCreator(IAppServicePipe appServicePipe)
        {
            _appServicePipe = appServicePipe;
        }

        public async Task<AppServiceConnectionStatus> CreateAppService(string serviceName, string packageFamilyName)
        {
            Logger.Log($"serviceName: {serviceName}, packageFamilyName: {packageFamilyName}");
            var service = new AppServiceConnection();
 
            service.AppServiceName = serviceName;
            service.PackageFamilyName = packageFamilyName;

            // Stays Unknown if OpenAsync throws, so callers receive Unknown instead of an
            // exception.
            AppServiceConnectionStatus status = AppServiceConnectionStatus.Unknown;
            try
            {
                status = await service.OpenAsync();
                Logger.Log($"Open status={status}");

                if (status == AppServiceConnectionStatus.Success)
                {
                    // Releases whatever the pipe held before associating the new connection under
                    // the service name.
                    _appServicePipe.ReleaseConnection();
                    _appServicePipe.AssociateConnection(service, serviceName);
                    return status;
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"ex={ExceptionUtils.ToStringNoStack(ex)}");
            }
            // Reached on a non-success status or after an exception; the status returned is
            // Unknown in the exception case.
            service.Dispose();

            return status;
        }

        public void ReleaseAppService()
        {
            Logger.LogFunction();
            _appServicePipe.ReleaseConnection();
        }
    }
}
