/*
 * Declares Win32 calls and constants for waiting on device installs, attaching to a console,
 * keeping the system awake and getting device arrival and removal messages.
 * RegisterForDeviceNotifications builds a device interface filter in unmanaged memory and
 * registers a window for WM_DEVICECHANGE. The handle it returns is for
 * UnregisterDeviceNotification.
 */
namespace FenteVel
{
    using System;
    using System.Runtime.InteropServices;
    internal static class NativeMethods
    {
        [DllImport("cfgmgr32.dll")]
        internal static extern int CMP_WaitNoPendingInstallEvents(int dwTimeout);

        /// <summary>
        /// Return values of CMP_WaitNoPendingInstallEvents: 0 when no installs are pending,
        /// WAIT_TIMEOUT when the timeout ran out first, -1 on failure.
        /// </summary>
        public const int WAIT_OBJECT_0 = 0;
        public const int WAIT_TIMEOUT = 0x102;
        public const int WAIT_FAILED = -1;

        [DllImport("kernel32.dll")]
        internal static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll")]
        internal static extern uint SetThreadExecutionState(uint esFlags);
        /// <summary>
        /// Passed to SetThreadExecutionState to ask that the system not sleep while it is set.
        /// </summary>
        public const uint ES_SYSTEM_REQUIRED = 0x00000001;

        // Registering for device notifications
        internal const int WM_DEVICECHANGE = 0x0219;
        internal const int DBT_DEVICEARRIVAL = 0x8000;  // system detected a new device
        internal const int DBT_DEVICEREMOVECOMPLETE = 0x8004; // device is gone
        internal const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        internal const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        internal const int WS_OVERLAPPED = 0;
        internal const int WS_VISIBLE = 0x10000000;
        internal const int WS_CAPTION = 0xC00000;
        internal const int WS_THICKFRAME = 0x40000;

        /// <summary>
        /// Sequential layout with Unicode chars makes Marshal.SizeOf give the native size that
        /// dbcc_size must hold.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            /// <summary>
            /// One UTF-16 char for the name, set to zero below, since a registration filter names
            /// no device.
            /// </summary>
            public ushort dbcc_name;
        }

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern IntPtr RegisterDeviceNotification(IntPtr hwnd, IntPtr notificationFilter, uint flags);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern uint UnregisterDeviceNotification(IntPtr handle);

        /// <summary>
        /// Returns the handle from RegisterDeviceNotification, which is zero when registration
        /// fails; SetLastError is set on the import, so Marshal.GetLastWin32Error gives the reason.
        /// </summary>
        internal static IntPtr RegisterForDeviceNotifications(IntPtr windowHandle)
        {
            /*
            * Register to receive device notification messages.
            * The window receiving the messages will handle WM_DEVICECHANGE.
            */

            IntPtr result;
            DEV_BROADCAST_DEVICEINTERFACE devBroadcastDeviceInterface = new DEV_BROADCAST_DEVICEINTERFACE();
            IntPtr devBroadCastDeviceInterfacePointer = IntPtr.Zero;

            try
            {
                int size = Marshal.SizeOf(devBroadcastDeviceInterface);
                devBroadcastDeviceInterface.dbcc_size = size;
                devBroadcastDeviceInterface.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
                devBroadcastDeviceInterface.dbcc_reserved = 0;
                devBroadcastDeviceInterface.dbcc_classguid = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");
                devBroadcastDeviceInterface.dbcc_name = 0;
                devBroadCastDeviceInterfacePointer = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadCastDeviceInterfacePointer, true);

                // Flag 0 (DEVICE_NOTIFY_WINDOW_HANDLE) makes the handle a window, so the messages
                // arrive as WM_DEVICECHANGE in that window's message procedure.
                result = RegisterDeviceNotification(windowHandle, devBroadCastDeviceInterfacePointer, DEVICE_NOTIFY_WINDOW_HANDLE);
            }
            finally
            {
                // The filter buffer is freed in finally whether or not the call throws, so it is
                // never kept after registration.
                if (devBroadCastDeviceInterfacePointer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(devBroadCastDeviceInterfacePointer);
                }
            }

            return result;
        }

    }
}
