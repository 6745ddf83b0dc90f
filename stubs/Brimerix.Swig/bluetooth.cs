// Stand-in for the native core's Bluetooth peer manager (Brimerix.Swig.bluetooth, SWIG bindings of
// the C++ core, which talks to the Bluetooth stack and to the phone-facing HID driver). There is no
// Bluetooth stack or driver here: starting and the peer scan switch do nothing, and the HID driver
// is the version set in HidDriverVersion (null: not installed).
using System;
using Brimerix.Swig.common;

namespace Brimerix.Swig.bluetooth
{
    public class BluetoothPeerManager
    {
        /// <summary>Win32 ERROR_NOT_FOUND: no HID driver is installed.</summary>
        public const int HID_DRIVER_NOT_FOUND = 1168;

        /// <summary>Win32 ERROR_REVISION_MISMATCH: the HID driver is older than required.</summary>
        public const int HID_DRIVER_OUTDATED = 1306;

        /// <summary>The installed phone-facing HID driver's version; null when none is installed.</summary>
        public Version HidDriverVersion { get; set; }

        public Version RequiredHidDriverVersion { get; } = new Version(1, 0);

        public void start(bool autoConnect)
        {
        }

        public void enablePeerScans(bool enable)
        {
        }

        /// <summary>0 when the installed HID driver is at least the required version.</summary>
        public error_code verifyHidDriverVersion()
        {
            if (HidDriverVersion == null)
            {
                return new error_code(HID_DRIVER_NOT_FOUND);
            }
            return new error_code(HidDriverVersion < RequiredHidDriverVersion ? HID_DRIVER_OUTDATED : 0);
        }
    }
}
