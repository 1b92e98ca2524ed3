/*
 * Runs CM002X1AuthServiceControl.exe under mono against a registry and a services folder built in
 * a temporary directory, then checks its output and which service files remain. Run prepares the
 * child process's environment and returns its standard output once the process has exited with
 * code 0. The theory writes the SharedDLLs value and the service state for each case before
 * calling Run.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// CM002X1AuthServiceControl.exe run under mono as the README starts it: stubs/ first on PATH,
    /// with a registry and a services folder of its own.
    /// </summary>
    public class AuthServiceControlTests
    {
        const string Service = "ZalreRelCM002X1AuthService";

        static string Run(string registry, string services)
        {
            // root is four levels above the test binaries. The stubs folder there goes in front of
            // PATH, so commands the tool runs are looked up there first.
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
            var start = new ProcessStartInfo("mono", "CM002X1AuthServiceControl.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["PATH"] = Path.Combine(root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            start.EnvironmentVariables["CM_SERVICES"] = services;
            // Sends mono's trace listener output to standard output, so the logged count can be
            // read from the returned text.
            start.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
            using (Process process = Process.Start(start))
            {
                // Reading all output before WaitForExit keeps a full pipe from stalling the child
                // process.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        /// <summary>
        /// count null: the SharedDLLs key holds another value but not this one.
        /// </summary>
        [Theory]
        [InlineData(1, "RUNNING", false, "1")]
        [InlineData(2, "RUNNING", true, "2")]
        [InlineData(null, "RUNNING", false, "-1")]
        [InlineData(0, "STOPPED", false, "0")]
        public void Uninstall_RemovesTheServiceOnTheLastCount(int? count, string state, bool stays, string logged)
        {
            // A count of 1 removes the service and 2 keeps it running. With only an unrelated
            // entry under SharedDLLs the tool logs -1 and removes the service. A count of 0 with a
            // stopped service logs 0 and removes it.
            string temp = Path.Combine(Path.GetTempPath(), "auth-" + Guid.NewGuid().ToString("N"));
            string key = Path.Combine(temp, "registry/LocalMachine/software/microsoft/windows/currentversion/shareddlls");
            string services = Path.Combine(temp, "services");
            Directory.CreateDirectory(key);
            Directory.CreateDirectory(services);
            // The value is named after the service exe's path, or after another path when count is
            // null; in that case the other entry holds 1.
            File.WriteAllText(Path.Combine(key, "values.xml"), string.Format(
                "<values><value name=\"{0}\" type=\"int\">{1}</value></values>",
                count == null ? @"\Other\Other.exe" : @"\CM002X1\CM002X1AuthService.exe", count ?? 1));
            // Each service is a file named after it in the services folder, holding its state on
            // one line.
            File.WriteAllText(Path.Combine(services, Service), state + "\n");

            string output = Run(Path.Combine(temp, "registry"), services);

            Assert.Contains("CM002X1AuthService Count: " + logged, output);
            Assert.Equal(stays, File.Exists(Path.Combine(services, Service)));
            if (stays)
            {
                Assert.Equal("RUNNING", File.ReadAllText(Path.Combine(services, Service)).Trim());
            }
        }
    }
}
