// Stand-in for the Operations Manager SDK and its management server: a management group is the
// file <serverName>.xml in the working folder, read on every call and written back on every change.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.EnterpriseManagement.Administration;
using Microsoft.EnterpriseManagement.Common;
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.ConnectorFramework;
using Microsoft.EnterpriseManagement.Monitoring;

namespace Microsoft.EnterpriseManagement
{
    public class ManagementGroup
    {
        private readonly string strServerFile;

        /// <summary>
        /// Connects by loading the management group of serverName; a server without a file cannot be reached.
        /// </summary>
        public ManagementGroup(string serverName)
        {
            strServerFile = Path.GetFullPath(serverName + ".xml");
            Load();
        }

        internal XDocument Load()
        {
            if (!File.Exists(strServerFile))
                throw new MonitoringException("Management server cannot be reached: no " + strServerFile);
            return XDocument.Load(strServerFile);
        }

        internal void Save(XDocument xmlDoc)
        {
            xmlDoc.Save(strServerFile);
        }

        public ConnectorFrameworkAdministration GetConnectorFrameworkAdministration()
        {
            return new ConnectorFrameworkAdministration(this);
        }

        public ManagementGroupAdministration GetAdministration()
        {
            return new ManagementGroupAdministration(this);
        }

        /// <summary>
        /// Takes criteria of the form Id = '&lt;guid&gt;' and returns the classes with that id.
        /// </summary>
        public ReadOnlyCollection<MonitoringClass> GetMonitoringClasses(MonitoringClassCriteria criteria)
        {
            Match match = Regex.Match(criteria.Criteria, @"^\s*Id\s*=\s*'([^']*)'\s*$");
            if (!match.Success)
                throw new MonitoringException("Unsupported criteria: " + criteria.Criteria);
            Guid guidId = new Guid(match.Groups[1].Value);
            return ClassElements(guidId).Select(e => new MonitoringClass(guidId)).ToList().AsReadOnly();
        }

        public ReadOnlyCollection<MonitoringObject> GetMonitoringObjects(MonitoringClass monitoringClass)
        {
            return ClassElements(monitoringClass.Id).Elements("MonitoringObject").Select(e => new MonitoringObject(e)).ToList().AsReadOnly();
        }

        private IEnumerable<XElement> ClassElements(Guid guidId)
        {
            return Load().Root.Elements("MonitoringClass").Where(e => (Guid)e.Attribute("Id") == guidId);
        }
    }
}
