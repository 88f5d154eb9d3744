/*
 * Stand-in for the installers that the custom actions start: VC_redist.x64.exe, YogaDNSSetup.exe and
 * YogaDNS's unins000.exe. Copied under each name, it appends its own file name and arguments as one
 * line to the file named by STUB_LOG, and exits.
 */
using System;
using System.IO;
using System.Reflection;

namespace SetupStandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string name = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            File.AppendAllText(Environment.GetEnvironmentVariable("STUB_LOG"),
                name + " " + string.Join(" ", args) + Environment.NewLine);
        }
    }
}
