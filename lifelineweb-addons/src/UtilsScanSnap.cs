/*
 * Starts a scan on the scanner manager application. ThreadScan looks for its main window by class
 * name, launching the program from its registry App Paths entry and polling if absent. A 64-bit
 * process then runs a helper executable three times, each time fed a freshly written temporary INI
 * command file, while a 32-bit process sends WM_COPYDATA carrying a packed SS_SCAN block.
 * Registry, temp-path and profile-string access go through raw Win32 imports. The nested IniFile
 * class wraps profile-string reads and writes for one INI file with the assembly name as default
 * section.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace lifelineweb_addons
{
    public class UtilsScanSnap
    {
        [DllImport("USER32.DLL")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// The COPYDATASTRUCT is passed by reference so the receiving window reads dwData, cbData
        /// and lpData from it during the call.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern Int32 SendMessage(IntPtr hWnd, UInt32 Msg, UInt32 wParam, ref COPYDATASTRUCT lParam);
        /// <summary>
        /// Header of a WM_COPYDATA payload: dwData carries a command code and cbData the byte
        /// length of the block at lpData.
        /// </summary>
        public struct COPYDATASTRUCT {
        public int dwData;
        public int cbData;
        public IntPtr lpData;
        }
        /// <summary>
        /// The key handle is a UIntPtr so predefined roots like HKEY_LOCAL_MACHINE can be passed
        /// directly.
        /// </summary>
        [DllImport("advapi32.DLL")]
	    public static extern int RegOpenKeyEx(UIntPtr hKey, string lpSubKey, uint ulOptions, uint samDesired, out UIntPtr phkResult);
        [DllImport("advapi32.DLL")]
        public static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, IntPtr lpReserved, out uint lpType, StringBuilder lpData, ref uint lpcbData);
        [DllImport("advapi32.DLL")]
        public static extern int RegCloseKey(UIntPtr hKey);
        /// <summary>
        /// Writes the current user's temp folder, ending in a backslash, into the buffer.
        /// </summary>
        [DllImport("Kernel32.dll")]
	    public static extern uint GetTempPath(int nBufferLength, StringBuilder lpBuffer);
        /// <summary>
        /// Marshalled size: 4 bytes Mode, 4 bytes for the bool (marshalled as a Win32 BOOL), 255
        /// inline AppName bytes = 263, rounded up to 264 by 4-byte packing.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
        private struct SS_SCAN
        {
            public int Mode;
		    public bool ScanningSide;
		    /// <summary>
		    /// The managed array must hold at least 255 bytes when marshalled, which is why
		    /// SendStartScan allocates exactly that many.
		    /// </summary>
		    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
		    public byte[] AppName;
        }
        private readonly static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        public const int WM_COPYDATA = 0x004A;
        /// <summary>
        /// With no path given the file is "&lt;assembly name&gt;.ini", resolved against the current
        /// directory when FileInfo is built; omitted sections default to the assembly name.
        /// </summary>
        public class IniFile
        {
            public FileInfo File;

            string EXE = Assembly.GetExecutingAssembly().GetName().Name;

            [DllImport("kernel32", CharSet = CharSet.Unicode)]
            static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

            [DllImport("kernel32", CharSet = CharSet.Unicode)]
            static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

            public IniFile(string IniPath = null)
            {
                File = new FileInfo(IniPath ?? EXE + ".ini");
            }

            public string Read(string Key, string Section = null)
            {
                // Values longer than the 254-character buffer are truncated; a missing key yields
                // the empty default.
                var RetVal = new StringBuilder(255);
                GetPrivateProfileString(Section ?? EXE, Key, "", RetVal, 255, File.FullName);
                return RetVal.ToString();
            }

            public void Write(string Key, string Value, string Section = null)
            {
                WritePrivateProfileString(Section ?? EXE, Key, Value, File.FullName);
            }

            public void DeleteKey(string Key, string Section = null)
            {
                // A null value makes the Win32 call remove the key.
                Write(Key, null, Section ?? EXE);
            }

            public void DeleteSection(string Section = null)
            {
                // A null key makes the Win32 call remove the whole section.
                Write(null, null, Section ?? EXE);
            }

            public bool KeyExists(string Key, string Section = null)
            {
                // A key that exists with an empty value is reported as absent.
                return Read(Key, Section).Length > 0;
            }
        }

        /// <summary>
        /// Declared without a CharSet, so strings marshal as ANSI; ThreadScan uses it to build the
        /// temporary command file.
        /// </summary>
        [DllImport("kernel32")]
        public static extern int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        // procedimientos y funciones

        public static int? ThreadScan()
        {
            // Stays 0 on the 32-bit path because SendStartScan's return is discarded; on 64-bit it
            // becomes the scan run's exit code, or -1 when the helper is not registered.
            int result = 0;
            // A null title matches any window of that class; IntPtr.Zero means none is open.
            IntPtr hWnd = FindWindow("ScanSnap Manager MainWndClass", null);

            if (hWnd == IntPtr.Zero)
            {
                string ssHomePath = GetSsHomePath();
                if (!string.IsNullOrEmpty(ssHomePath))
                {
                    try
                    {
                        // The handle is released at once because nothing waits on this process;
                        // Start may return null.
                        Process.Start(ssHomePath)?.Dispose();

                        // Polls up to 10 times, 500 ms apart, so about 5 seconds for the window to
                        // appear.
                        for (int i = 0; i < 10; i++)
                        {
                            Thread.Sleep(500);

                            hWnd = FindWindow("ScanSnap Manager MainWndClass", null);
                            if (hWnd != IntPtr.Zero)
                                break;
                        }
                    }
                    catch
                    {
                        // No se pudo iniciar ScanSnap, continuar
                    }
                }

                // Null means no manager window, distinct from the numeric result returned after a
                // scan attempt.
                if (hWnd == IntPtr.Zero)
                {
                    return null;
                }
            }
            // En 64 bits el método de invocado < SendMessage > no funciona. Algo le pasa al < SS_SCAN > strSCAN
            if (Environment.Is64BitProcess)
            {
                // Three runs share one temp file: command mode 2 with Mode 0, the scan command 33
                // (the same code SendStartScan puts in dwData), then mode 2 with Mode 1; only the
                // middle run's exit code is kept.
                string pathControlCommand = GetControlCommandIniPath();
                WritePrivateProfileString("Command", "CommandMode", "2", pathControlCommand);
                WritePrivateProfileString("Common", "Mode", "0", pathControlCommand);
                WritePrivateProfileString("Common", "AppName", "LifelinewebAddons", pathControlCommand);
                LaunchPfuSsMonSdk(pathControlCommand);
                // Deleting between runs keeps each file limited to its own keys; otherwise
                // ScanningSide from the scan step would still be present in the third run's file.
                File.Delete(pathControlCommand);
                WritePrivateProfileString("Command", "CommandMode", "33", pathControlCommand);
                WritePrivateProfileString("Common", "Mode", "0", pathControlCommand);
                WritePrivateProfileString("Common", "ScanningSide", "0", pathControlCommand);
                WritePrivateProfileString("Common", "AppName", "LifelinewebAddons", pathControlCommand);
                result = LaunchPfuSsMonSdk(pathControlCommand);
                File.Delete(pathControlCommand);
                WritePrivateProfileString("Command", "CommandMode", "2", pathControlCommand);
                WritePrivateProfileString("Common", "Mode", "1", pathControlCommand);
                WritePrivateProfileString("Common", "AppName", "LifelinewebAddons", pathControlCommand);
                LaunchPfuSsMonSdk(pathControlCommand);
                File.Delete(pathControlCommand);
            }
            else
            {
                // 32 bits: útilizar el método SendMessage() e invocación de FindWindow.
                SendStartScan(hWnd);
            }
            return result;
        }

        /// <summary>
        /// Blocks until the helper exits and returns its exit code, or -1 when it is not
        /// registered. The INI path is quoted so spaces in the temp folder survive; a start failure
        /// throws out of ThreadScan.
        /// </summary>
        private static int LaunchPfuSsMonSdk(string iniPath)
        {
            string pfuSsMonSdkPath = GetPfuSsMonSdkPath();
            if (pfuSsMonSdkPath == null)
                return -1;

            using (var process = new Process
            {
                StartInfo =
                {
                    FileName = pfuSsMonSdkPath,
                    Arguments = "\"" + iniPath + "\""
                }
            })
            {
                process.Start();
                process.WaitForExit();

                return process.ExitCode;
            }
        }

        // mensaje Start.Scan

        private static int SendStartScan(IntPtr hWnd)
        {
            // Copies the SS_SCAN block into CoTaskMem memory for WM_COPYDATA; SendMessage does not
            // return until the window has processed the message, so the memory can be freed right
            // after.
            COPYDATASTRUCT param;
            SS_SCAN strSCAN;
            param = new COPYDATASTRUCT();
            param.dwData = 33;
            // Mode <> 0 todas las páginas.
            // ScanningSide True = doble cara ' False = cara unica.
            strSCAN = new SS_SCAN();
            strSCAN.Mode = 0;
            strSCAN.ScanningSide = true;
            // "LifelinewebAddons" fills 17 of the 255 bytes; the remaining 238 stay zero, which
            // terminates the name.
            strSCAN.AppName = new byte[255];

            byte[] appNameBytes = Encoding.ASCII.GetBytes("LifelinewebAddons");
            Array.Copy(appNameBytes, strSCAN.AppName, appNameBytes.Length);

            param.lpData = Marshal.AllocCoTaskMem(Marshal.SizeOf(strSCAN));
            Marshal.StructureToPtr(strSCAN, param.lpData, true);
            param.cbData = Marshal.SizeOf(strSCAN);

            int result = SendMessage(hWnd, WM_COPYDATA, 0u, ref param);

            Marshal.FreeCoTaskMem(param.lpData);

            return result;
        }
        // procedimientos y funciones


        private static string GetSsHomePath()
        {
            // Reads the default (unnamed) value of the App Paths key in HKEY_LOCAL_MACHINE;
            // returns null if the key cannot be opened or the query fails, and closes the key in
            // both cases.
            string subKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\PfuSsMon.exe";
            UIntPtr phkResult;
            const uint KEY_READ = 0x20019u;
            if (RegOpenKeyEx(HKEY_LOCAL_MACHINE, subKey, 0u, KEY_READ, out phkResult) == 0)
            {
                uint nSize = 1024u;
                uint type;
                string path = null;
                StringBuilder strSsHomePath = new StringBuilder((int)nSize);
                if (RegQueryValueEx(phkResult, "", IntPtr.Zero, out type, strSsHomePath, ref nSize) == 0)
                {
                    path = strSsHomePath.ToString();
                }
                RegCloseKey(phkResult);
                return path;
            }
            return null;
        }

        /// <summary>
        /// Returns the same fixed file name in the temp folder on every call, so all command runs
        /// reuse one file.
        /// </summary>
        private static string GetControlCommandIniPath()
        {
            StringBuilder pathBuilder = new StringBuilder(260);
            GetTempPath(260, pathBuilder);
            return Path.Combine(pathBuilder.ToString(), "LifelinewebAddons.ini");
        }

        /// <summary>
        /// Same lookup as GetSsHomePath, but for the helper executable that ThreadScan runs on
        /// 64-bit.
        /// </summary>
        private static string GetPfuSsMonSdkPath()
        {
            string subKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\PfuSsMonSdk.exe";
            UIntPtr phkResult;
            const uint KEY_READ = 0x20019u;
            if (RegOpenKeyEx(HKEY_LOCAL_MACHINE, subKey, 0u, KEY_READ, out phkResult) == 0)
            {
                uint nSize = 1024u;
                uint type;
                string path = null;
                StringBuilder strPfuSsMonSdkPath = new StringBuilder((int)nSize);
                if (RegQueryValueEx(phkResult, "", IntPtr.Zero, out type, strPfuSsMonSdkPath, ref nSize) == 0)
                {
                    path = strPfuSsMonSdkPath.ToString();
                }
                RegCloseKey(phkResult);
                return path;
            }
            return null;
        }
    }
}
