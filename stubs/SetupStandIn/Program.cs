/*
 * Stand-in for the installers that the custom actions start: VC_redist.x64.exe, YogaDNSSetup.exe and
 * YogaDNS's unins000.exe. Copied under each name, it appends its own file name and arguments as one
 * line to the file named by STUB_LOG, and exits.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace SetupStandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string name = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            byte[] line = Encoding.UTF8.GetBytes(name + " " + string.Join(" ", args) + Environment.NewLine);
            using (var log = new FileStream(Environment.GetEnvironmentVariable("STUB_LOG"), FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
            {
                // Installers started together append to the same log: a lock on it keeps each line whole.
                while (true)
                {
                    try
                    {
                        log.Lock(0, 1);
                        break;
                    }
                    catch (IOException)
                    {
                        Thread.Sleep(10);
                    }
                }
                log.Seek(0, SeekOrigin.End);
                log.Write(line, 0, line.Length);
            }
        }
    }
}
