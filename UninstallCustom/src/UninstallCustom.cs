/*
 * Uninstall runs the base step first, then three private cleanup steps in a fixed order, and waits
 * for each launched process to exit so that the next step starts only after the previous one ends.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Configuration.Install;
using System.IO;
using System.Text;
using System.ComponentModel;

namespace UninstallCustom
{
    /// <summary>
    /// Installer tools such as InstallUtil only pick up Installer subclasses that carry this
    /// attribute set to true.
    /// </summary>
    [RunInstaller(true)] // ✅ 반드시 추가
    public class UninstallCustom : Installer
    {
        public override void Uninstall(IDictionary stateSaver)
        {
            // 필수
            base.Uninstall(stateSaver);

            logFileClear();
            NRPT_OFF_CACHECLEAR();
            UninstallYogaDNS();
            
        }
        private void UninstallYogaDNS()
        {
            // The path is fixed, so if the client is installed anywhere else, this step quietly
            // does nothing.
            string un = @"C:\Program Files (x86)\YogaDNS\unins000.exe";

            if (!File.Exists(un))
            {
                return;
            }

            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = un,
                Arguments = "/NORESTART",
                UseShellExecute = true,
                Verb = "runas"           // 관리자 권한 시도
            };

            // With shell execute, Start can return null, and the null check then skips the wait.
            System.Diagnostics.Process.Start(psi)?.WaitForExit();

        }
        private void logFileClear()
        { 
        
            //로그 파일 초기화 
            string userAppData = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string vnetPath = userAppData + "\\VNET";
            // The result is the roaming AppData folder followed by \VNET\UserData, and Vn.log is
            // looked up there.
            string vnetUserDataPath = vnetPath + "\\UserData";

            // 로그 파일이 존재하면 삭제
            if (File.Exists(vnetUserDataPath + "\\Vn.log"))
            {
                File.Delete(vnetUserDataPath + "\\Vn.log");
            }
        }
        private void NRPT_OFF_CACHECLEAR()
        {
            //NRPT_OFF_CashClear.ps1 스크립트를 실행

            var script =
                "$ErrorActionPreference = 'Stop'; " +
                "Get-DnsClientNrptRule | Where-Object { $_.DisplayName -eq 'VNET DNS' } | Remove-DnsClientNrptRule -Force -Confirm:$false; " +
                "Clear-DnsClientCache";

            // -EncodedCommand expects Base64 of UTF-16LE text, which Encoding.Unicode produces, so
            // the braces, quotes and $ signs need no shell escaping.
            var encoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(script));

            var psi = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = "-NoLogo -NoProfile -NonInteractive -EncodedCommand " + encoded,
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden
            };

            using (var p = Process.Start(psi))
            {
                // Waiting here ensures the rule removal and cache flush finish before the DNS
                // client uninstaller starts.
                p.WaitForExit();
                var exit = p.ExitCode;
            }
        }
    }
}
