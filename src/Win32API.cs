/*
 * Controls Windows services on this or another host through the service control manager, plus one
 * user32 import. Each public service operation goes through call, which opens the manager and the
 * named service, runs one advapi32 function on the service handle and closes both handles, so
 * nothing is kept between calls. A false return becomes a Win32Exception through check.
 * WaitForServiceStatusWOE polls getServiceStatus until the status matches or the time is up, and
 * WaitForServiceStatus throws where it would return false.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;

namespace Solbetec.Win32API
{
    public static class User32
    {
        /// <summary>
        /// Passing IntPtr.Zero releases the lock; Windows lets only one window be locked at a time.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool LockWindowUpdate(IntPtr hWndLock);
    }

    /// <summary>
    /// A service of a host ("." is this machine) through the service control manager. A failed
    /// call throws Win32Exception.
    /// </summary>
    public static class Services
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct SERVICE_STATUS
        {
            public int serviceType, currentState, controlsAccepted, win32ExitCode, serviceSpecificExitCode, checkPoint, waitHint;
        }

        private const uint SC_MANAGER_CONNECT = 0x0001;
        /// <summary>
        /// Full rights are asked for even for status and config queries, so every operation needs
        /// an account allowed to change the service.
        /// </summary>
        private const uint SERVICE_ALL_ACCESS = 0xF01FF;
        private const uint SERVICE_NO_CHANGE = 0xFFFFFFFF;
        private const int SERVICE_CONTROL_STOP = 1;

        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, uint access);
        [DllImport("advapi32.dll", EntryPoint = "OpenServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenService(IntPtr scManager, string serviceName, uint access);
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool QueryServiceStatus(IntPtr service, ref SERVICE_STATUS status);
        [DllImport("advapi32.dll", EntryPoint = "StartServiceW", SetLastError = true)]
        private static extern bool StartService(IntPtr service, int argc, IntPtr argv);
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool ControlService(IntPtr service, int control, ref SERVICE_STATUS status);
        [DllImport("advapi32.dll", EntryPoint = "QueryServiceConfigW", SetLastError = true)]
        private static extern bool QueryServiceConfig(IntPtr service, IntPtr config, int size, out int needed);
        [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfigW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ChangeServiceConfig(IntPtr service, uint type, uint startType, uint errorControl, string binaryPath,
            string loadOrderGroup, IntPtr tagId, string dependencies, string startName, string password, string displayName);
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr handle);

        /// <summary>
        /// Must run right after the failing call: SetLastError keeps that call's error code for
        /// GetLastWin32Error, and another native call in between could replace it.
        /// </summary>
        private static void check(bool ok)
        {
            if (!ok) {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>Opens the service, runs call on its handle and closes both handles.</summary>
        private static T call<T>(string host, string serviceName, Func<IntPtr, T> call)
        {
            // A null machine name opens this machine's manager; any other host gets the two
            // leading backslashes, as in \\server.
            IntPtr scm = OpenSCManager((host == ".") ? null : @"\\" + host, null, SC_MANAGER_CONNECT);
            check(scm != IntPtr.Zero);
            try {
                IntPtr service = OpenService(scm, serviceName, SERVICE_ALL_ACCESS);
                check(service != IntPtr.Zero);
                try {
                    // Here call is the delegate parameter, which hides the method's own name, so
                    // this is no recursion. The service handle is closed before the manager, also
                    // when call or check throws.
                    return call(service);
                } finally {
                    CloseServiceHandle(service);
                }
            } finally {
                CloseServiceHandle(scm);
            }
        }

        public static ServiceControllerStatus getServiceStatus(string host, string serviceName)
        {
            return call(host, serviceName, s => {
                SERVICE_STATUS status = new SERVICE_STATUS();
                check(QueryServiceStatus(s, ref status));
                // The native state codes, 1 stopped up to 7 paused, have the same values as
                // ServiceControllerStatus.
                return (ServiceControllerStatus)status.currentState;
            });
        }

        public static ServiceStartMode getServiceStartMode(string host, string serviceName)
        {
            return call(host, serviceName, s => {
                IntPtr config = Marshal.AllocHGlobal(8192);
                try {
                    int needed;
                    // A configuration larger than the fixed 8192 bytes makes this fail and throw.
                    // The native start codes, 0 boot up to 4 disabled, equal ServiceStartMode's
                    // values, and the value is read before finally frees the buffer.
                    check(QueryServiceConfig(s, config, 8192, out needed));
                    // dwStartType follows dwServiceType in QUERY_SERVICE_CONFIG.
                    return (ServiceStartMode)Marshal.ReadInt32(config, 4);
                } finally {
                    Marshal.FreeHGlobal(config);
                }
            });
        }

        public static void setServiceStartMode(string host, string serviceName, ServiceStartMode mode)
        {
            call(host, serviceName, s => {
                // Null strings, a zero tag pointer and SERVICE_NO_CHANGE leave every setting but
                // the start type as it is; true only fills call's result type.
                check(ChangeServiceConfig(s, SERVICE_NO_CHANGE, (uint)mode, SERVICE_NO_CHANGE, null, null, IntPtr.Zero, null, null, null, null));
                return true;
            });
        }

        public static void StartService(string host, string serviceName)
        {
            call(host, serviceName, s => {
                // Binds to the private import, whose (IntPtr, int, IntPtr) signature these
                // arguments match; no start arguments are passed.
                check(StartService(s, 0, IntPtr.Zero));
                return true;
            });
        }

        public static void StopService(string host, string serviceName)
        {
            call(host, serviceName, s => {
                SERVICE_STATUS status = new SERVICE_STATUS();
                // Only sends the stop request, which returns without waiting for the service to
                // reach Stopped.
                check(ControlService(s, SERVICE_CONTROL_STOP, ref status));
                return true;
            });
        }

        /// <summary>Waits up to seconds for the status; throws TimeoutException when it does not come.</summary>
        public static void WaitForServiceStatus(string host, string serviceName, ServiceControllerStatus status, int seconds)
        {
            if (!WaitForServiceStatusWOE(host, serviceName, status, seconds)) {
                throw new System.ServiceProcess.TimeoutException("The service \"" + serviceName + "\" did not reach the status " + status + " in " + seconds + " seconds.");
            }
        }

        /// <summary>Like WaitForServiceStatus, but returns false when the time runs out.</summary>
        public static bool WaitForServiceStatusWOE(string host, string serviceName, ServiceControllerStatus status, int seconds)
        {
            // The deadline is in local clock time. With 0 seconds the status is read once; with 5,
            // about 20 reads run 250 ms apart, each opening and closing both handles. A
            // Win32Exception from a read ends the wait.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (getServiceStatus(host, serviceName) != status) {
                if (DateTime.Now >= end) {
                    return false;
                }
                Thread.Sleep(250);
            }
            return true;
        }
    }
}
