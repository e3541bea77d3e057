/*
 * Reports whether the HPSA key exists under HKEY_LOCAL_MACHINE\SOFTWARE, disposing the opened key
 * before returning.
 */
using Microsoft.Win32;

namespace HPSystemsTools
{
    public static class HPSA
    {
        public static bool IsInstalled()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\HPSA"))
            {
                return key != null;
            }
        }
    }
}
