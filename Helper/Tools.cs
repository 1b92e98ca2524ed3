/*
 * Static helpers that read and write single registry values: the Windows build number, or an
 * integer or string by key path and value name. One integer reader uses HKEY_LOCAL_MACHINE and the
 * others use HKEY_CURRENT_USER. Each opens its key, touches one value and closes the key. Absence
 * is reported through a sentinel return value rather than an exception.
 */
using System;
using Microsoft.Win32;

namespace Helper
{
    static class Tools
    {
        public static bool IsWin11OrAbove()
        {

            string KeyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            string CurrentBuildNumber = Registry.GetValue(KeyName, "CurrentBuildNumber", "").ToString();
            try
            {
                // Builds 22000 and above count as Windows 11. Text that is not a number makes
                // Convert throw, and the catch returns false.
                if (Convert.ToInt32(CurrentBuildNumber) >= 22000)
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }
        public static int GetLocalMachineRegistryDataInt(string lpSubKey, string lpValueName)
        {
            // Opened read-only and closed once the value is read. On a 64-bit OS a 32-bit process
            // sees the WOW6432Node view of this key.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(lpSubKey);
            if (key != null)
            {
                object value = key.GetValue(lpValueName);
                key.Close();
                // The sentinels differ, so callers can tell the cases apart: -1 means the value is
                // missing and -2 means the key is missing.
                if (value == null)
                {
                    return -1;
                }
                // A DWORD value arrives as an int; a string value is parsed and throws if it is
                // not numeric.
                int data = Convert.ToInt32(value);
                return data;
            }
            else
            {
                return -2;
            }
        }
        
        public static int GetRegistryDataInt(string lpSubKey, string lpValueName)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(lpSubKey);
            if (key != null)
            {
                object value = key.GetValue(lpValueName);
                key.Close();
                if (value == null)
                {
                    return -1;
                }
                int data = Convert.ToInt32(value);
                return data;
            }
            else
            {
                // Unlike the HKEY_LOCAL_MACHINE reader, a missing key here also returns -1, the
                // same as a missing value.
                return -1;
            }
        }
        public static int SetRegistryDataInt(string lpSubKey, string lpValueName, object data)
        {
            // The key is opened writable; if the path does not exist it is created, and the value
            // is written as a DWORD either way. Returns 0 on success and -1 only when creation
            // yields null.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(lpSubKey, true);
            if (key != null)
            {
                using (key) key.SetValue(lpValueName, data, RegistryValueKind.DWord);
            }
            else
            {
                key = Registry.CurrentUser.CreateSubKey(lpSubKey, true);
                if (key != null)
                {
                    using (key) key.SetValue(lpValueName, data, RegistryValueKind.DWord);
                }
                else
                {
                    return -1;
                }
            }
            return 0;
        }
        public static string GetRegistryDataString(string lpSubKey, string lpValueName)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(lpSubKey);
            if (key != null)
            {
                object value = key.GetValue(lpValueName);
                key.Close();
                if (value == null) 
                {
                    return "";
                }
                // Non-string values are turned into text with ToString, so a DWORD of 5 reads back
                // as "5".
                string data = value.ToString();
                return data;
            }
            else
            {
                return "";
            }
        }
    }
}
