/*
 * Removes the ZalreRelCM002X1AuthService Windows service once the shared-DLL reference count for
 * its executable is one or less. Main reads that count through
 * Tools.GetLocalMachineRegistryDataInt and traces it. It then runs net.exe stop and sc.exe delete,
 * hidden, waiting for each to exit before going on.
 */
using Helper;
using System;

namespace CM002X1AuthServiceControl
{
    internal class Program
    {
        static void DebugMessageWriteLine(string message)
        {
            System.Diagnostics.Trace.WriteLine("[CM][CM002X1AuthServiceControl] " + message);
        }
        static void Main(string[] args)
        {
            int exitCode = 0;
            string lpSubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs";
            string pathname = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) + @"\CM002X1\CM002X1AuthService.exe";
            // The value name is the executable's full path. A missing value gives -1 and a missing
            // key gives -2, so both cases also pass the check below and the service is removed.
            int refCount = Tools.GetLocalMachineRegistryDataInt(lpSubKey, pathname);
            DebugMessageWriteLine("CM002X1AuthService Count: " + refCount.ToString());

            // A count of 2 means another installation still references the file, so the service is
            // left alone.
            if (1 >= refCount)
            {
                System.Diagnostics.ProcessStartInfo procStartInfo = new System.Diagnostics.ProcessStartInfo();
                procStartInfo.Arguments = @"stop ZalreRelCM002X1AuthService";
                procStartInfo.FileName = "net.exe";
                procStartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                procStartInfo.CreateNoWindow = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(procStartInfo))
                {
                    // Waiting lets the stop finish before sc.exe runs; deleting a still-running
                    // service only marks it for deletion until it stops.
                    proc.WaitForExit();
                    // Retrieve the app's exit code  
                    exitCode = proc.ExitCode;
                }

                procStartInfo = new System.Diagnostics.ProcessStartInfo();
                procStartInfo.Arguments = @"delete ZalreRelCM002X1AuthService";
                procStartInfo.FileName = "sc.exe";
                procStartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                procStartInfo.CreateNoWindow = true;
                using (System.Diagnostics.Process proc = System.Diagnostics.Process.Start(procStartInfo))
                {
                    proc.WaitForExit();
                    // Retrieve the app's exit code  
                    exitCode = proc.ExitCode;
                }
            }
        }

    }
}
