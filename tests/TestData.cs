using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace cyreVex.Tests
{
    /// <summary>
    /// Points the stand-ins at stubs/data and builds filter documents in the form the add-in hands to
    /// ServerFactory.
    /// </summary>
    public static class TestData
    {
        public static readonly string Root = FindRoot();

        /// <summary>
        /// Runs as the test assembly loads, before any provider reads a path. Mono's test AppDomain has no
        /// trailing separator on its base directory, which the code appends file names to (Visio's add-in
        /// domain has one), so it is added here.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
                setup.ApplicationBase = baseDirectory + Path.DirectorySeparatorChar;
            }
            // The add-in's install step: Utilities.AppPath finds the add-in's folder through this value.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Visio\\Addins\\cyreVex.ServerDataAddIn")
                .SetValue("Manifest", AppDomain.CurrentDomain.BaseDirectory + "cyreVex.ServerDataAddIn.vsto|vstolocal");
            // The log, settings and event log go under the test's folder, not the user's.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "eventlog"));
            Environment.SetEnvironmentVariable("SCOM_DATA_DIR", Path.Combine(Root, "stubs", "data", "scom"));
            Environment.SetEnvironmentVariable("SCCM_DATA_DIR", Path.Combine(Root, "stubs", "data", "sccm"));
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "cyreVex.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        /// <summary>
        /// One server type: its servers and its fields, each field written "Name:attr1,attr2".
        /// </summary>
        public static string ServerType(string type, string[] servers, params string[] fields)
        {
            string xml = "<va-servertype type='" + type + "'>";
            foreach (string server in servers)
                xml += "<va-servers id='" + server + "'/>";
            xml += "<va-filter>";
            foreach (string field in fields)
            {
                string[] parts = field.Split(':');
                xml += "<va-field fieldname='" + parts[0] + "'>";
                if (parts.Length > 1)
                    foreach (string attribute in parts[1].Split(','))
                        xml += "<va-filterattribute filtername='" + attribute + "'/>";
                xml += "</va-field>";
            }
            return xml + "</va-filter></va-servertype>";
        }

        public static XmlDocument Filter(params string[] serverTypes)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<cyreVex>" + string.Concat(serverTypes) + "</cyreVex>");
            return doc;
        }
    }
}
