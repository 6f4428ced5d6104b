// Stand-in for the Operations Manager SDK and its management server: monitoring classes and the criteria that find them.
using System;

namespace Microsoft.EnterpriseManagement.Configuration
{
    public class MonitoringClassCriteria
    {
        public MonitoringClassCriteria(string criteria)
        {
            Criteria = criteria;
        }

        public string Criteria { get; }
    }

    public class MonitoringClass
    {
        internal MonitoringClass(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }
    }
}
