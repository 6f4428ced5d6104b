// Stand-in for the Operations Manager SDK and its management server: the group's administration, which holds its settings.
using Microsoft.EnterpriseManagement.Administration.Settings;

namespace Microsoft.EnterpriseManagement.Administration
{
    public class ManagementGroupAdministration
    {
        internal ManagementGroupAdministration(ManagementGroup mg)
        {
            Settings = new ManagementGroupSettings(mg);
        }

        public ManagementGroupSettings Settings { get; }
    }
}
