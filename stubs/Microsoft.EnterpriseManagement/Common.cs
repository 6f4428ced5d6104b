// Stand-in for the Operations Manager SDK and its management server: the error it throws.
using System;

namespace Microsoft.EnterpriseManagement.Common
{
    public class MonitoringException : Exception
    {
        public MonitoringException(string message) : base(message)
        {
        }
    }
}
