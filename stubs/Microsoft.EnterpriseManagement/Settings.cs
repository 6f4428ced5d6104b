// Stand-in for the Operations Manager SDK and its management server: a setting is an attribute of
// the management group file's root element.
using Microsoft.EnterpriseManagement.Common;
using System.Xml.Linq;

namespace Microsoft.EnterpriseManagement.Administration.Settings
{
    public static class NotificationServer
    {
        public static class WebAddresses
        {
            public const string WebConsole = "WebConsole";
        }
    }

    public class ManagementGroupSettings
    {
        private readonly ManagementGroup mg;

        internal ManagementGroupSettings(ManagementGroup mg)
        {
            this.mg = mg;
        }

        public string GetDefaultValue(string setting)
        {
            XAttribute xmlValue = mg.Load().Root.Attribute(setting);
            if (xmlValue == null)
                throw new MonitoringException("The management group has no setting " + setting);
            return xmlValue.Value;
        }
    }
}
