/*
 * Runs the custom actions through the example host, on a setup folder, registry and application data
 * that each test lays out under a temporary folder, with the stand-ins of stubs/ in place of the
 * programs that they start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CustomActions.Tests
{
    /// <summary>
    /// Each test gets a fresh instance, so the constructor lays out a new work folder and an empty
    /// registry before every test, and Dispose removes the one file that lives outside that folder.
    /// </summary>
    public class CustomActionTests : IDisposable
    {
        private const string VcKey = @"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\14.0\VC\Runtimes\x64";
        private const string YogaEntry = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\YogaDNS_is1";
        /// <summary>
        /// A copy sits at this root path as well as at the literal backslash name, and only this
        /// one outlives the test's work folder.
        /// </summary>
        private const string RootUninstaller = "/Program Files (x86)/YogaDNS/unins000.exe";
        private static readonly string Temp = Path.Combine(Path.GetTempPath(), "custom-action-tests");
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string StandIn = Path.Combine(Bin, "SetupStandIn.exe");
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each test's folder name is unique.
        /// </summary>
        private readonly string work = Path.Combine(Temp, Guid.NewGuid().ToString("N"));
        private readonly string log;
        private readonly string vnLog;

        static CustomActionTests()
        {
            // Deleting once per run clears folders and registry data left by earlier runs.
            if (Directory.Exists(Temp))
            {
                Directory.Delete(Temp, true);
            }
            // The registry and the application data folder both resolve under Temp, so the tests
            // touch neither of the machine's own.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Temp, "registry"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Temp, "config"));
            string stubs = Path.GetFullPath(Path.Combine(Bin, "../../../../../stubs"));
            // The separator is ':', so programs started by bare name are looked up in stubs before
            // the rest of PATH.
            Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        public CustomActionTests()
        {
            // Passing false means no throw when SOFTWARE is absent; the VC key and every uninstall
            // entry start out gone.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);
            Directory.CreateDirectory(Path.Combine(work, "setup/VCRUNTIME"));
            Directory.CreateDirectory(Path.Combine(work, "setup/YogaDNS"));
            // Install passes "work/setup/", and GetDirectoryName drops the trailing slash to give
            // "work/setup", the folder these copies sit under.
            File.Copy(StandIn, Path.Combine(work, "setup/VCRUNTIME/VC_redist.x64.exe"));
            File.Copy(StandIn, Path.Combine(work, "setup/YogaDNS/YogaDNSSetup.exe"));
            vnLog = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/VNET/UserData/Vn.log";
            Directory.CreateDirectory(Path.GetDirectoryName(vnLog));
            // An empty Vn.log lets each test check that it was deleted.
            File.WriteAllText(vnLog, "");
            // cp in PlaceUninstaller inherits this directory, so its literal-name copy lands in
            // this test's own folder.
            Environment.CurrentDirectory = work;
            log = Path.Combine(work, "stubs.log");
            Environment.SetEnvironmentVariable("STUB_LOG", log);
        }

        public void Dispose()
        {
            File.Delete(RootUninstaller);
        }

        [Fact]
        public void Install_clears_the_log_and_runs_the_bundled_installers_and_the_old_uninstaller()
        {
            // The key reads v14 but Installed is 0, so the runtime installer still starts.
            SetVcRuntime(0);
            Registry.LocalMachine.CreateSubKey(YogaEntry).SetValue("DisplayName", "YogaDNS");
            Registry.LocalMachine.CreateSubKey(YogaEntry).SetValue("DisplayVersion", "1.1.5");
            PlaceUninstaller();
            Install();
            Assert.False(File.Exists(vnLog));
            // UninstallYogaDNS waits for exit, so its line is already in the log and needs no
            // polling.
            Assert.Contains("unins000.exe /NORESTART", Log());
            Assert.True(Started("VC_redist.x64.exe"));
            Assert.True(Started("YogaDNSSetup.exe"));
        }

        [Fact]
        public void Uninstall_clears_the_log_removes_the_rule_and_runs_the_uninstaller()
        {
            PlaceUninstaller();
            Uninstall();
            Assert.False(File.Exists(vnLog));
            // Equal checks both lines, their order, and that nothing else was logged.
            Assert.Equal(new[]
            {
                "powershell.exe $ErrorActionPreference = 'Stop'; Get-DnsClientNrptRule | Where-Object { $_.DisplayName -eq 'VNET DNS' } | Remove-DnsClientNrptRule -Force -Confirm:$false; Clear-DnsClientCache",
                "unins000.exe /NORESTART"
            }, Log());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Install_starts_the_runtime_without_its_key_and_skips_it_with_v14_installed(bool installed)
        {
            // With installed false there is no key at all; with true, "v14" and Installed 1 skip
            // the runtime.
            if (installed)
            {
                SetVcRuntime(1);
            }
            Install();
            Assert.Equal(!installed, Started("VC_redist.x64.exe"));
        }

        [Theory]
        [InlineData("Other", "9.0", true)]
        [InlineData("YogaDNS", null, true)]
        [InlineData("YogaDNS", "1.2.0", false)]
        public void Install_starts_the_yogadns_setup_when_none_is_registered_or_it_is_newer(string name, string version, bool starts)
        {
            // "Other" lacks "Yoga" and a null version leaves DisplayVersion unset; both give an
            // empty version, so the setup starts. With "1.2.0" the bundled copy is not newer, so
            // it does not.
            Registry.LocalMachine.CreateSubKey(YogaEntry).SetValue("DisplayName", name);
            if (version != null)
            {
                Registry.LocalMachine.CreateSubKey(YogaEntry).SetValue("DisplayVersion", version);
            }
            Install();
            Assert.Equal(starts, Started("YogaDNSSetup.exe"));
        }

        [Fact]
        public void Install_and_uninstall_pass_over_a_missing_yogadns_uninstaller()
        {
            // No uninstaller was placed, and the root copy from earlier tests was deleted, so
            // File.Exists is false.
            Install();
            Uninstall();
            Assert.DoesNotContain(Log(), line => line.StartsWith("unins000.exe"));
        }

        private void Install()
        {
            InstallUtil.Program.Main(new[] { "/targetdir=" + work + "/setup/", typeof(InstallCustom.InstallCustom).Assembly.Location });
        }

        private void Uninstall()
        {
            // "/u" has no '=', so it selects Uninstall and is not added as a parameter.
            InstallUtil.Program.Main(new[] { "/u", typeof(UninstallCustom.UninstallCustom).Assembly.Location });
        }

        private static void SetVcRuntime(int installed)
        {
            // "v14.36.32532.00" splits at '.' to "v14".
            Registry.LocalMachine.CreateSubKey(VcKey).SetValue("Version", "v14.36.32532.00");
            Registry.LocalMachine.CreateSubKey(VcKey).SetValue("Installed", installed);
        }

        private void PlaceUninstaller()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(RootUninstaller));
            File.Copy(StandIn, RootUninstaller, true);
            // Under MONO_IOMAP the file APIs turn backslashes into folders, so cp makes the literal name.
            Process.Start("cp", "\"" + StandIn + @""" 'C:\Program Files (x86)\YogaDNS\unins000.exe'").WaitForExit();
        }

        private string[] Log()
        {
            // Before any installer has written, the log file does not exist yet.
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        // The bundled installers start without a wait: their line is polled for, five seconds at most.
        private bool Started(string name)
        {
            for (int i = 0; i < 50 && !Log().Any(line => line.StartsWith(name)); i++)
            {
                Thread.Sleep(100);
            }
            // The recheck counts a line written during the last sleep.
            return Log().Any(line => line.StartsWith(name));
        }
    }
}
