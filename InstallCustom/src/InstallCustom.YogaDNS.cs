/*
 * Launches the bundled YogaDNS setup from the target directory when no matching product is
 * registered, or when the setup's product version is newer than the registered one. InstallYogaDNS
 * gets the installed version from getYogaVer, which scans the machine-wide uninstall entries and
 * returns an empty string when it finds none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Configuration.Install;
using Microsoft.Win32;

namespace InstallCustom
{
    public partial class InstallCustom : System.Configuration.Install.Installer
    {
        private void InstallYogaDNS(String targetDir)
        {
            ///// ysc 버전 체크
            string yogaVer = getYogaVer();
            // An empty string means no entry matched, or the matching entry had no DisplayVersion,
            // so setup runs without a version comparison.
            if (yogaVer.Equals(""))
            {
                Process proc = new Process();
                proc.StartInfo.FileName = targetDir + "\\YogaDNS\\YogaDNSSetup.exe";
                proc.Start();
                return;
            }

            // The Version constructor throws if either string is not in dotted numeric form.
            Version currVer = new Version(FileVersionInfo.GetVersionInfo(targetDir + "\\YogaDNS\\YogaDNSSetup.exe").ProductVersion);
            Version regVer  = new Version(yogaVer);
            // CompareTo returns 1 only when the bundled setup is strictly newer, e.g. 1.2.0
            // against 1.1.5; equal or older versions skip setup.
            if (currVer.CompareTo(regVer)==1)
            {
                if (File.Exists(targetDir + "\\YogaDNS\\YogaDNSSetup.exe"))
                {
                    Process proc = new Process();
                    proc.StartInfo.FileName = targetDir + "\\YogaDNS\\YogaDNSSetup.exe";
                    proc.Start();
                }
            }
        }
        /// <summary>
        /// yoga 버전 체크
        /// </summary>
        private String getYogaVer()
        {
            string yogaVer = "";
            string uninstallPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            RegistryKey rKey = Registry.LocalMachine.OpenSubKey(uninstallPath, false);
            if (rKey != null)
            {
                foreach (string str in rKey.GetSubKeyNames())
                {
                    RegistryKey subKey = Registry.LocalMachine.OpenSubKey(uninstallPath + "\\" + str, false);
                    using (subKey)
                    {
                        // Contains is case-sensitive, and the first matching entry ends the
                        // search.
                        if (subKey.GetValue("DisplayName") != null && subKey.GetValue("DisplayName").ToString().Contains("Yoga"))
                        {
                            // Breaking here leaves yogaVer empty, so the caller treats the product
                            // as not installed.
                            if (subKey.GetValue("DisplayVersion") == null)
                                break;

                            yogaVer = subKey.GetValue("DisplayVersion").ToString();
                            break;
                        }
                    }
                }
                rKey.Close();
            }
            return yogaVer;
        }

    }
}
