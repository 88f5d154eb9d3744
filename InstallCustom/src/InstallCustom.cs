/*
 * Runs extra steps after the base install, in this order: it deletes an existing Vn.log under the
 * user's roaming application data, starts the bundled x64 runtime installer unless the registry
 * shows v14 installed, then runs an older tool's uninstaller and waits for it, and last starts the
 * bundled YogaDNS setup when none is registered or the bundled one is newer.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;

namespace InstallCustom
{
	[System.ComponentModel.RunInstaller(true)]
	public partial class InstallCustom : Installer
	{
		public override void Install(IDictionary stateSaver)
		{
			base.Install(stateSaver);
			logFileClear();
			// Only the directory part of the targetdir parameter is kept, and the VCRUNTIME folder
			// is looked up under it.
			string targetdir = System.IO.Path.GetDirectoryName(Context.Parameters["targetdir"]);
			InstallVCRuntime(targetdir);
			// Add in removal of an old program
			UninstallYogaDNS();
			InstallYogaDNS(targetdir);
		}

		private void UninstallYogaDNS()
		{
			string path = @"C:\Program Files (x86)\YogaDNS\unins000.exe";
			if (!File.Exists(path))
			{
				return; // Nothing to uninstall
			}
			ProcessStartInfo psi = new ProcessStartInfo();
			psi.FileName = path;
			psi.Arguments = "/NORESTART";
			psi.UseShellExecute = true;
			psi.Verb = "runas";
			// The uninstaller runs elevated through the shell.
			Process.Start(psi)?.WaitForExit();
		}

		private void InstallVCRuntime(string targetdir)
		{
			string reg_file_key =
				@"SOFTWARE\Wow6432Node\Microsoft\VisualStudio\14.0\VC\Runtimes\x64";
			RegistryKey key = Registry.LocalMachine.OpenSubKey(reg_file_key, false);
			// Without the key the runtime was never installed, and the installer runs.
			// A Version value such as v14.36.32532.00 splits to v14, and the installer is
			// skipped only if Installed is also 1.
			if (key != null && key.GetValue("Version").ToString().Split('.')[0].Equals("v14")
				&& ((int)key.GetValue("Installed")) == 1)
			{

			}
			else
			{
				if (File.Exists(targetdir + "\\VCRUNTIME\\VC_redist.x64.exe"))
				{
					Process p = new Process();
					p.StartInfo.FileName = targetdir + "\\VCRUNTIME\\VC_redist.x64.exe";
					p.Start();
				}
			}
		}
		private void logFileClear()
		{
			string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\VNET\\UserData";
			if (File.Exists(appData + "\\Vn.log"))
			{

				File.Delete(appData + "\\Vn.log");
			}
		}
	}
}
