// Stand-in for the Operations Manager SDK and its management server: a monitoring object is a
// MonitoringObject element of the management group file, and its related objects are the ones nested in it.
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.EnterpriseManagement.Monitoring
{
    public class MonitoringObject
    {
        private readonly XElement xmlObject;

        internal MonitoringObject(XElement xmlObject)
        {
            this.xmlObject = xmlObject;
        }

        public string DisplayName
        {
            get { return (string)xmlObject.Attribute("DisplayName"); }
        }

        public ReadOnlyCollection<MonitoringObject> GetRelatedMonitoringObjects()
        {
            return xmlObject.Elements("MonitoringObject").Select(e => new MonitoringObject(e)).ToList().AsReadOnly();
        }
    }
}
