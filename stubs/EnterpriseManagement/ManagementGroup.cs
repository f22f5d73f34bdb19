// Stand-in for the SCOM SDK (Microsoft.EnterpriseManagement): SCOM is a server that manages machines,
// so this plain stand-in "connects" to a management server by reading that server's content from
// <SCOM_DATA_DIR>/<server>.xml:
//   <managementgroup name="MG">
//     <computer name="" displayName="" healthState="Success" inMaintenanceMode="false" isManaged="true">
//       <alert name="" resolutionState="0" inMaintenanceMode="false" timeRaised="2026-12-01T10:00:00" timeResolved=""/>
//       <discovery status="" name="" displayName=""/>
//     </computer>
//   </managementgroup>
// Only the members SCOMProvider calls exist.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Security;
using System.Xml;
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.Monitoring;

namespace Microsoft.EnterpriseManagement
{
    public class ManagementGroupConnectionSettings
    {
        public ManagementGroupConnectionSettings(string serverName) { ServerName = serverName; }
        public string ServerName { get; private set; }
        public string Domain { get; set; }
        public string UserName { get; set; }
        public SecureString Password { get; set; }
    }

    public class ManagementGroup
    {
        readonly List<PartialMonitoringObject> computers = new List<PartialMonitoringObject>();

        public ManagementGroup(ManagementGroupConnectionSettings settings)
        {
            string file = Path.Combine(Environment.GetEnvironmentVariable("SCOM_DATA_DIR") ?? "", settings.ServerName + ".xml");
            // A missing user name is refused here, where the SDK would connect with the caller's
            // Windows credentials, and the content comes from a local XML file instead of a
            // server.
            if (string.IsNullOrEmpty(settings.UserName) || !File.Exists(file))
                throw new UnauthorizedAccessException("The connection to management server " + settings.ServerName + " was refused.");
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            Name = doc.DocumentElement.GetAttribute("name");
            foreach (XmlElement c in doc.SelectNodes("/managementgroup/computer"))
                computers.Add(new PartialMonitoringObject(this, c));
        }

        public string Name { get; private set; }

        public MonitoringClass GetMonitoringClass(SystemMonitoringClass systemClass)
        {
            return new MonitoringClass(systemClass);
        }

        public ReadOnlyCollection<PartialMonitoringObject> GetPartialMonitoringObjects(MonitoringClass monitoringClass)
        {
            return new ReadOnlyCollection<PartialMonitoringObject>(monitoringClass.SystemClass == SystemMonitoringClass.Computer ? computers : new List<PartialMonitoringObject>());
        }

        internal static bool Flag(XmlElement e, string name)
        {
            return string.Equals(e.GetAttribute(name), "true", StringComparison.OrdinalIgnoreCase);
        }

        internal static DateTime? Time(XmlElement e, string name)
        {
            string value = e.GetAttribute(name);
            return value.Length == 0 ? (DateTime?)null : DateTime.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}

namespace Microsoft.EnterpriseManagement.Configuration
{
    public enum SystemMonitoringClass { Computer }

    public enum HealthState { Uninitialized, Success, Warning, Error }

    public class MonitoringClass
    {
        internal MonitoringClass(SystemMonitoringClass systemClass) { SystemClass = systemClass; }
        internal SystemMonitoringClass SystemClass { get; private set; }
    }
}

namespace Microsoft.EnterpriseManagement.Monitoring
{
    public class PartialMonitoringObject
    {
        readonly XmlElement data;

        internal PartialMonitoringObject(ManagementGroup group, XmlElement computer)
        {
            ManagementGroup = group;
            data = computer;
        }

        public ManagementGroup ManagementGroup { get; private set; }
        public string Name { get { return data.GetAttribute("name"); } }
        public string DisplayName { get { return data.GetAttribute("displayName"); } }
        public HealthState HealthState { get { return (HealthState)Enum.Parse(typeof(HealthState), data.GetAttribute("healthState"), true); } }
        public bool InMaintenanceMode { get { return ManagementGroup.Flag(data, "inMaintenanceMode"); } }
        public bool IsManaged { get { return ManagementGroup.Flag(data, "isManaged"); } }

        public ReadOnlyCollection<MonitoringAlert> GetMonitoringAlerts()
        {
            List<MonitoringAlert> alerts = new List<MonitoringAlert>();
            foreach (XmlElement a in data.SelectNodes("alert"))
                alerts.Add(new MonitoringAlert(a));
            return alerts.AsReadOnly();
        }

        public ReadOnlyCollection<MonitoringDiscovery> GetMonitoringDiscoveries()
        {
            List<MonitoringDiscovery> discoveries = new List<MonitoringDiscovery>();
            foreach (XmlElement d in data.SelectNodes("discovery"))
                discoveries.Add(new MonitoringDiscovery(d));
            return discoveries.AsReadOnly();
        }
    }

    public class MonitoringAlert
    {
        readonly XmlElement data;
        internal MonitoringAlert(XmlElement alert) { data = alert; }
        public string Name { get { return data.GetAttribute("name"); } }
        public byte ResolutionState { get { return byte.Parse(data.GetAttribute("resolutionState"), CultureInfo.InvariantCulture); } }
        public bool MonitoringObjectInMaintenanceMode { get { return ManagementGroup.Flag(data, "inMaintenanceMode"); } }
        /// <summary>
        /// Times are parsed from the file as written, with an unspecified kind, whereas the SDK
        /// reports alert times in UTC; a missing timeRaised throws InvalidOperationException here.
        /// </summary>
        public DateTime TimeRaised { get { return ManagementGroup.Time(data, "timeRaised").Value; } }
        public DateTime? TimeResolved { get { return ManagementGroup.Time(data, "timeResolved"); } }
    }

    public class MonitoringDiscovery
    {
        readonly XmlElement data;
        internal MonitoringDiscovery(XmlElement discovery) { data = discovery; }
        public string Status { get { return data.GetAttribute("status"); } }
        public string Name { get { return data.GetAttribute("name"); } }
        public string DisplayName { get { return data.GetAttribute("displayName"); } }
    }
}
