// The stand-in host program playing Visio's part: installs the add-in (its registry value), gives it an
// AppDomain based in its folder with its .dll.config, and runs the host window inside that domain.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace VisioHost
{
    /// <summary>
    /// Unlike Visio, which reads the Manifest value under its Addins registry key to find an
    /// add-in, this host takes the add-in folder as its argument and writes that value itself. It
    /// then loads the add-in by a fixed assembly and ThisAddIn type name instead of through the
    /// manifest.
    /// </summary>
    static class Program
    {
        internal const string AddInName = "cyreVex.ServerDataAddIn";
        const string InDomain = "--in-addin-domain";

        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == InDomain) return Hosted.Run(args.Skip(1).ToArray());
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: VisioHost.exe <add-in folder> [drawing, stencil or template to open]");
                return 2;
            }
            char sep = Path.DirectorySeparatorChar;
            string folder = Path.GetFullPath(args[0]).TrimEnd(sep) + sep;
            if (!File.Exists(folder + AddInName + ".dll"))
            {
                Console.Error.WriteLine("No " + AddInName + ".dll in " + folder);
                return 2;
            }
            // What the add-in's setup writes; Utilities.AppPath reads the folder back from it.
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Visio\Addins\" + AddInName))
                k.SetValue("Manifest", folder + AddInName + ".vsto|vstolocal");

            var setup = new AppDomainSetup
            {
                ApplicationBase = folder,
                ConfigurationFile = folder + AddInName + ".dll.config",
                ApplicationName = AddInName
            };
            AppDomain domain = AppDomain.CreateDomain(AddInName, null, setup);
            var inner = new[] { InDomain }.Concat(args.Skip(1).Select(Path.GetFullPath)).ToArray();
            return domain.ExecuteAssembly(Assembly.GetExecutingAssembly().Location, inner);
        }
    }

    // Runs in the add-in's domain: the Visio stand-in, the add-in and the window share it.
    static class Hosted
    {
        internal static int Run(string[] files)
        {
            Application.EnableVisualStyles();
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s, e) => HostForm.ShowError(null, e.Exception);

            var app = new Microsoft.Office.Interop.Visio.Application();
            var form = new HostForm(app);
            Microsoft.Office.Tools.AddInBase addIn = null;
            try
            {
                Assembly asm = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Program.AddInName + ".dll"));
                addIn = (Microsoft.Office.Tools.AddInBase)Activator.CreateInstance(asm.GetType(Program.AddInName + ".ThisAddIn", true));
                addIn.Start(app);
            }
            catch (Exception e) { HostForm.ShowError(null, e); }
            foreach (string f in files) form.OpenPath(f);
            form.RefreshAll();
            Application.Run(form);
            try { app.Quit(); addIn?.Stop(); }
            catch (Exception e) { Console.Error.WriteLine(e); }
            return 0;
        }
    }
}
