using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Foundation.Collections;
using Brimerix;
using Brimerix.AppService;
using Brimerix.Collections;
using Brimerix.Ipc;
using Brimerix.UiCommon;

namespace Brimerix.WebPhoneClient
{
    /// <summary>
    /// This class implements the app service message handler for the 'IddServiceState' app service.

    /// Messages from the CAppServiceClient process:
    /// 1 - 'GetState'   - return the status Installed, CurrentState and StartType
    /// </summary>
    class IddServiceState : BaseAppServiceMessageHandler
    {
        /// <summary>
        /// Service looked up by name; both the manager and the service are opened with read access
        /// only.
        /// </summary>
        private const string serviceName = "UnisonIddService";
        private const uint GENERIC_READ = 0x80000000;
        private const int ERROR_SERVICE_DOES_NOT_EXIST = 1060;
        private const int SC_STATUS_PROCESS_INFO = 0;

        public IddServiceState(IIpcConnectableDuplexPipe pipe) 
            : base(pipe, "IddServiceState")
        {
        }

        protected override async Task HandleMessageImpl(ValueSet message, Func<ValueSet, Task> response)
        {
            if (!message.TryGetValueTyped("function", out string func))
            {
                return;
            }

            Logger.Log("func=" + func);

            // prepare the response
            var res = new ValueSet();            

            switch (func)
            {
                // Only "GetState" fills the response; a missing function sends no response at all.
                case "GetState":
                    {
                        // connect to services manager and query the driver
                        if (getServiceState(out bool installed, out uint currentState, out uint startType))
                        {
                            Logger.Log(level_enum.Info, $"getServiceState installed={installed} currentState={currentState} startType={startType}");
                            res.Add("Installed", installed);
                            res.Add("CurrentState", currentState);
                            res.Add("StartType", startType);
                            res.Add("result", "Success");
                        }
                        else 
                        {
                            Logger.Log(level_enum.Info, "getServiceState failed");
                            res.Add("result", "Failed");
                        }

                        await response(res);
                        break;
                    }
                // The "Failed" entry goes into res, but an empty ValueSet is what is actually
                // sent.
                default:
                    {
                        // return empty
                        res.Add("result", "Failed");
                        await response(new ValueSet());
                        break;
                    }
            }
        }

        /// <summary>
        /// Query the IDD services manager and get and start type
        /// </summary>
        /// <param name="installed">True if the service is installed</param>
        /// <param name="currentState">state could be (SERVICE_STOPPED, SERVICE_START_PENDING, SERVICE_STOP_PENDING, SERVICE_RUNNING, ...)</param>
        /// <param name="startType">start type could be (SERVICE_BOOT_START, SERVICE_SYSTEM_START, SERVICE_AUTO_START, SERVICE_DEMAND_START, SERVICE_DISABLED)</param>
        /// <returns>True if success else False</returns>
        private bool getServiceState(out bool installed, out uint currentState, out uint startType)
        {
            // Out values are set first so every early return reports not installed, state 0 and
            // start type 0.
            installed = false;
            currentState = 0;
            startType = 0;

            var servicesManager = IntPtr.Zero;
            var iddService = IntPtr.Zero;

            try
            {
                // connect to the service manager
                if (!getServicesManager(out servicesManager))
                {
                    // can't connect to the service manager
                    return false;
                }

                // Open the Unison id driver service
                if (!getIddService(servicesManager, out iddService))
                {
                    // can't open the service. It considered as OK because the installed value is false
                    return true;
                }

                // From here on a failed state or start type query still returns true, so the
                // caller may get installed=true with 0 for the field that could not be read.
                installed = true;

                // the service is installed: get the current state
                if (!getCurrentState(iddService, out currentState)) 
                {
                    // can't get the current service state
                    return true;
                }

                // get the start type
                if (!getStartType(iddService, out startType))
                {
                    // can't get the start type
                    return true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
            finally
            {
                // close the service handle
                if (iddService != IntPtr.Zero)
                {
                    ServiceStatePInvoke.CloseServiceHandle(iddService);
                }

                // close the services manager handle
                if (servicesManager != IntPtr.Zero)
                {
                    ServiceStatePInvoke.CloseServiceHandle(servicesManager);
                }
            }

            return true;
        }

        /// <summary>
        /// Connect to the Windows services manager
        /// </summary>
        /// <param name="servicesManager">The returned services manager handle</param>
        /// <returns>True if success else false</returns>
        private bool getServicesManager(out IntPtr servicesManager)
        {
            // open the services manager for reading
            servicesManager = ServiceStatePInvoke.OpenSCManager(null, null, GENERIC_READ);

            // Check if success
            if (servicesManager == IntPtr.Zero)
            {
                Logger.Log(level_enum.Info, $"getServiceState OpenSCManager failed {Marshal.GetLastWin32Error()}");
            }

            return servicesManager != IntPtr.Zero;
        }

        /// <summary>
        /// Get the Unison service handle
        /// </summary>
        /// <param name="servicesManager">The services manager</param>
        /// <param name="iddService">The returned Unison service handle</param>
        /// <returns>True if success else false</returns>
        private bool getIddService(IntPtr servicesManager, out IntPtr iddService)
        {
            // resolve the Unison id driver service instance
            iddService = ServiceStatePInvoke.OpenService(servicesManager, serviceName, GENERIC_READ);

            if (iddService != IntPtr.Zero)
            {
                return true;
            }

            // service cannot be found
            int err = Marshal.GetLastWin32Error();
            if (err == ERROR_SERVICE_DOES_NOT_EXIST)
            {
                Logger.Log(level_enum.Info, "getServiceState OpenService failed because service does not exist");
            }
            else
            {
                Logger.Log(level_enum.Info, $"getServiceState OpenService failed {err}");
            }
            return false;
        }

        /// <summary>
        /// Get the current service state of the Unison driver
        /// </summary>
        /// <param name="iddService">The Unison service handle</param>
        /// <param name="currentState">The current state</param>
        /// <returns>true if success else return false</returns>
        private bool getCurrentState(IntPtr iddService, out uint currentState)
        {
            // init the out params
            currentState = 0;

            var buffer = IntPtr.Zero;

            try
            {
                // The third parameter specifies the size of the buffer, in bytes.
                // First pass when the buffer is NULL to query the required size.
                int bytesNeeded = 0;
                ServiceStatePInvoke.QueryServiceStatusEx(iddService, SC_STATUS_PROCESS_INFO, buffer, bytesNeeded, out bytesNeeded);

                // allocate memory to get the state
                buffer = Marshal.AllocHGlobal(bytesNeeded);
                if (buffer == IntPtr.Zero)
                {
                    Logger.Log(level_enum.Info, $"getServiceState could not allocate buffer for QueryServiceStatusEx {Marshal.GetLastWin32Error()}");
                    return false;
                }

                // The state info should fit in one memory block

                if (!ServiceStatePInvoke.QueryServiceStatusEx(iddService, SC_STATUS_PROCESS_INFO, buffer, bytesNeeded, out bytesNeeded))
                {
                    // Failed to get the state
                    Logger.Log(level_enum.Info, $"getServiceState QueryServiceStatusEx failed {Marshal.GetLastWin32Error()}");
                    return false;
                }

                // get the service state
                var status = (ServiceStatePInvoke.SERVICE_STATUS_PROCESS)Marshal.PtrToStructure(buffer, typeof(ServiceStatePInvoke.SERVICE_STATUS_PROCESS));
                currentState = status.dwCurrentState;
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }

        /// <summary>
        /// Get the Unison id driver service start type
        /// </summary>
        /// <param name="iddService"> The driver service handle</param>
        /// <param name="startType">The driver start type</param>
        /// <returns>true if success else return false</returns>
        private bool getStartType(IntPtr iddService, out uint startType)
        {
            // init the out params
            startType = 0;

            var buffer = IntPtr.Zero;

            try
            {
                // QueryServiceConfig is expected to fail with an error code of ERROR_INSUFFICIENT_BUFFER.
                // The third parameter specifies the size of the buffer, in bytes.
                // First pass when the buffer is NULL to query the required size.
                int bytesNeeded = 0;
                ServiceStatePInvoke.QueryServiceConfig(iddService, buffer, bytesNeeded, out bytesNeeded);

                // allocate memory to get the state
                buffer = Marshal.AllocHGlobal(bytesNeeded);
                if (buffer == IntPtr.Zero)
                {
                    Logger.Log(level_enum.Info, $"getStartType could not allocate buffer for QueryServiceStatusEx {Marshal.GetLastWin32Error()}");
                    return false;
                }

                // The config info should fit in one memory block

                if (!ServiceStatePInvoke.QueryServiceConfig(iddService, buffer, bytesNeeded, out bytesNeeded))
                {
                    // Failed to get the start type
                    Logger.Log(level_enum.Info, $"getStartType QueryServiceConfig failed {Marshal.GetLastWin32Error()}");
                    return false;
                }

                // get the service start type
                var status = (ServiceStatePInvoke.QUERY_SERVICE_CONFIG)Marshal.PtrToStructure(buffer, typeof(ServiceStatePInvoke.QUERY_SERVICE_CONFIG));
                startType = status.dwStartType;
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }
    }
}
