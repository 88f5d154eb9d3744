/*
 * Does the installer host's part, as InstallUtil does: installutil [/u] [/targetdir=DIR/] ASSEMBLY.
 * It creates each Installer type of the assembly marked [RunInstaller(true)], hands it the /name=value
 * arguments as its context's parameters, then calls Install and Commit, or Uninstall with /u.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

namespace InstallUtil
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var context = new InstallContext();
            foreach (var arg in args.Where(a => a.StartsWith("/") && a.Contains("=")))
            {
                int equals = arg.IndexOf('=');
                context.Parameters[arg.Substring(1, equals - 1)] = arg.Substring(equals + 1);
            }
            foreach (var type in Assembly.LoadFrom(args.Last()).GetTypes())
            {
                var attribute = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (attribute == null || !attribute.RunInstaller || !typeof(Installer).IsAssignableFrom(type))
                {
                    continue;
                }
                var installer = (Installer)Activator.CreateInstance(type);
                installer.Context = context;
                if (args.Contains("/u"))
                {
                    installer.Uninstall(null);
                }
                else
                {
                    var state = new Hashtable();
                    installer.Install(state);
                    installer.Commit(state);
                }
            }
        }
    }
}
