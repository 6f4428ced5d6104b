// Stand-in for the Operations Manager SDK and its management server: connectors are Connector
// elements of the management group file and alerts are Alert elements, one attribute per property.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.EnterpriseManagement.Common;

namespace Microsoft.EnterpriseManagement.ConnectorFramework
{
    public class ConnectorInfo
    {
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string Name { get; set; }
    }

    public class ConnectorFrameworkAdministration
    {
        private readonly ManagementGroup mg;

        internal ConnectorFrameworkAdministration(ManagementGroup mg)
        {
            this.mg = mg;
        }

        public MonitoringConnector GetMonitoringConnector(Guid id)
        {
            if (!mg.Load().Root.Elements("Connector").Any(e => (Guid)e.Attribute("Id") == id))
                throw new MonitoringException("No connector is registered with id " + id);
            return new MonitoringConnector(mg, id);
        }

        /// <summary>
        /// Registers a connector under id and returns it.
        /// </summary>
        public MonitoringConnector Setup(ConnectorInfo info, Guid id)
        {
            XDocument xmlDoc = mg.Load();
            xmlDoc.Root.Add(new XElement("Connector", new XAttribute("Id", id), new XAttribute("Name", info.Name),
                new XAttribute("DisplayName", info.DisplayName), new XAttribute("Description", info.Description)));
            mg.Save(xmlDoc);
            return new MonitoringConnector(mg, id);
        }
    }

    public class MonitoringConnector
    {
        private readonly ManagementGroup mg;
        private readonly Guid guidId;

        internal MonitoringConnector(ManagementGroup mg, Guid id)
        {
            this.mg = mg;
            guidId = id;
        }

        public void Initialize()
        {
            XDocument xmlDoc = mg.Load();
            xmlDoc.Root.Elements("Connector").First(e => (Guid)e.Attribute("Id") == guidId).SetAttributeValue("Initialized", true);
            mg.Save(xmlDoc);
        }

        /// <summary>
        /// Returns the alerts queued for this connector that it has not acknowledged since their last change.
        /// </summary>
        public ReadOnlyCollection<ConnectorMonitoringAlert> GetMonitoringAlerts()
        {
            return mg.Load().Root.Elements("Alert")
                .Where(e => (Guid?)e.Attribute("ConnectorId") == guidId && (Guid?)e.Attribute("AcknowledgedBy") != guidId)
                .Select(e => new ConnectorMonitoringAlert(mg, e)).ToList().AsReadOnly();
        }

        /// <summary>
        /// Moves this connector's bookmark past the alerts until they change again.
        /// </summary>
        public void AcknowledgeMonitoringAlerts(IEnumerable<ConnectorMonitoringAlert> alerts)
        {
            XDocument xmlDoc = mg.Load();
            foreach (ConnectorMonitoringAlert alert in alerts)
                ConnectorMonitoringAlert.Find(xmlDoc, alert.Id).SetAttributeValue("AcknowledgedBy", guidId);
            mg.Save(xmlDoc);
        }
    }

    public class ConnectorMonitoringAlert
    {
        private readonly Microsoft.EnterpriseManagement.ManagementGroup mg;

        internal ConnectorMonitoringAlert(Microsoft.EnterpriseManagement.ManagementGroup mg, XElement xmlAlert)
        {
            this.mg = mg;
            foreach (PropertyInfo property in Properties())
            {
                XAttribute xmlValue = xmlAlert.Attribute(property.Name);
                if (xmlValue != null)
                    property.SetValue(this, TypeDescriptor.GetConverter(Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType).ConvertFromInvariantString(xmlValue.Value));
            }
        }

        public Guid Id { get; set; }
        public Guid MonitoringRuleId { get; set; }
        public Guid? ConnectorId { get; set; }
        public byte ResolutionState { get; set; }
        public string Category { get; set; }
        public string ConnectorStatus { get; set; }
        public string Context { get; set; }
        public string CustomField1 { get; set; }
        public string CustomField2 { get; set; }
        public string CustomField3 { get; set; }
        public string CustomField4 { get; set; }
        public string CustomField5 { get; set; }
        public string CustomField6 { get; set; }
        public string CustomField7 { get; set; }
        public string CustomField8 { get; set; }
        public string CustomField9 { get; set; }
        public string CustomField10 { get; set; }
        public string Description { get; set; }
        public string IsMonitorAlert { get; set; }
        public string LastModified { get; set; }
        public string LastModifiedBy { get; set; }
        public string LastModifiedByNonConnector { get; set; }
        public string MaintenanceModeLastModified { get; set; }
        public string ManagementGroup { get; set; }
        public string ManagementGroupId { get; set; }
        public string ManagementGroupName { get; set; }
        public string MonitoringClassId { get; set; }
        public string MonitoringObjectDisplayName { get; set; }
        public string MonitoringObjectFullName { get; set; }
        public string MonitoringObjectHealthState { get; set; }
        public string MonitoringObjectId { get; set; }
        public string MonitoringObjectInMaintenanceMode { get; set; }
        public string MonitoringObjectName { get; set; }
        public string MonitoringObjectPath { get; set; }
        public string Name { get; set; }
        public string NetbiosComputerName { get; set; }
        public string NetbiosDomainName { get; set; }
        public string Owner { get; set; }
        public string Parameters { get; set; }
        public string PrincipalName { get; set; }
        public string Priority { get; set; }
        public string ProblemId { get; set; }
        public string RepeatCount { get; set; }
        public string ResolvedBy { get; set; }
        public string Severity { get; set; }
        public string SiteName { get; set; }
        public string StateLastModified { get; set; }
        public string TicketId { get; set; }
        public string TimeAdded { get; set; }
        public string TimeRaised { get; set; }
        public string TimeResolutionStateLastModified { get; set; }
        public string TimeResolved { get; set; }

        /// <summary>
        /// Writes the alert's current values back to the management group, which counts as a change.
        /// </summary>
        public void Update(string comment)
        {
            // The comment argument is not used in this stub, which only rewrites the alert's
            // attributes; the SDK's Update records the comment in the alert's history.
            XDocument xmlDoc = mg.Load();
            XElement xmlAlert = Find(xmlDoc, Id);
            foreach (PropertyInfo property in Properties())
                xmlAlert.SetAttributeValue(property.Name, property.GetValue(this));
            xmlAlert.SetAttributeValue("AcknowledgedBy", null);
            mg.Save(xmlDoc);
        }

        internal static XElement Find(XDocument xmlDoc, Guid id)
        {
            return xmlDoc.Root.Elements("Alert").First(e => (Guid)e.Attribute("Id") == id);
        }

        private static PropertyInfo[] Properties()
        {
            return typeof(ConnectorMonitoringAlert).GetProperties(BindingFlags.Public | BindingFlags.Instance);
        }
    }
}
