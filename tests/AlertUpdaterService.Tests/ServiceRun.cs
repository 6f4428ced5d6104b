using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlertUpdaterService.Tests
{
    /// <summary>
    /// Runs the real Service1 as the service host does, in a temporary working folder that holds its
    /// rules file, the stand-in's management group file (localhost.xml) and its event log.
    /// </summary>
    sealed class ServiceRun : IDisposable
    {
        public const string ConnectorId = "{EAC9EF4A-6E51-4D23-BCC0-153CC733D659}";
        public const string RuleA = "91f64592-ea07-4792-9311-39031a2f7225";
        public const string RuleB = "96dfe52c-8c41-4c3a-a1f0-dabb3996dd43";
        public const string WindowsClass = "5d50c426-65ba-4ff1-a361-cd91d6529acc";
        public const string Alert1 = "027e5781-a3b1-4d49-9823-091c9e25b950";
        public const string Alert2 = "6bd90c05-4dea-4748-88ac-c27fb1a31bdf";
        public const string Alert3 = "007ab418-15f2-482e-a588-11aa765ce204";
        public const string Alert4 = "a1e5d3b2-4c6f-4e8a-9b0c-1d2e3f405162";
        private static readonly string strStartFolder = Environment.CurrentDirectory;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "aus-" + Guid.NewGuid().ToString("N"));
        private AppDomain domain;
        private HostedService service;

        /// <summary>
        /// Writes the settings (a null value leaves that setting out), the rules file and the management group file.
        /// </summary>
        public ServiceRun(string rules, string managementGroup, params string[] settings)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "AlertUpdaterConfig.xml"), rules);
            File.WriteAllText(Path.Combine(Folder, "localhost.xml"), managementGroup);
            var values = new Dictionary<string, string> { { "RootManagementServerName", "localhost" }, { "PollingIntervalInSeconds", "1" },
                { "ConfigurationFilePath", ".\\AlertUpdaterConfig.xml" }, { "ExcludedResolutionStates", "255" }, { "FailoverMS", "" } };
            for (int i = 0; i < settings.Length; i += 2)
                values[settings[i]] = settings[i + 1];
            new XElement("configuration", new XElement("appSettings", values.Where(s => s.Value != null)
                .Select(s => new XElement("add", new XAttribute("key", s.Key), new XAttribute("value", s.Value))))).Save(Path.Combine(Folder, "AlertUpdaterService.exe.config"));
        }

        public static string Rules(string sources, string globalResolutionState = "251")
        {
            return "<ConnectorConfig GlobalResolutionState='" + globalResolutionState + "'><AlertSources>" + sources + "</AlertSources></ConnectorConfig>";
        }

        /// <summary>
        /// An AlertSource for a rule id, with property rules given as field, value and class id.
        /// </summary>
        public static string Source(string ruleId, params string[] properties)
        {
            string strProperties = "";
            for (int i = 0; i < properties.Length; i += 3)
                strProperties += new XElement("Property", new XAttribute("Field", properties[i]), new XAttribute("Value", properties[i + 1]), new XAttribute("Class", properties[i + 2]));
            return "<AlertSource Id='" + ruleId + "' Type='Rule' UserName='Ops'><Properties>" + strProperties + "</Properties></AlertSource>";
        }

        public static string Group(string content, string webConsole = "http://console.test/OperationsManager")
        {
            return "<ManagementGroup WebConsole='" + webConsole + "'>" + content + "</ManagementGroup>";
        }

        /// <summary>
        /// An alert queued for the service's connector.
        /// </summary>
        public static string Alert(string id, string ruleId, string attributes = "")
        {
            return "<Alert Id='" + id + "' Name='Alert " + id + "' MonitoringRuleId='" + ruleId + "' ConnectorId='" + ConnectorId + "' ResolutionState='0' " + attributes + " />";
        }

        /// <summary>
        /// Starts the service in an application domain of its own, which reads the settings that this run wrote.
        /// </summary>
        public void Start()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Folder, "log"));
            Environment.CurrentDirectory = Folder;
            if (domain != null)
                AppDomain.Unload(domain);
            domain = AppDomain.CreateDomain("AlertUpdaterService", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = Path.Combine(Folder, "AlertUpdaterService.exe.config") });
            service = (HostedService)domain.CreateInstanceAndUnwrap(typeof(HostedService).Assembly.FullName, typeof(HostedService).FullName);
            service.Call("OnStart", new object[] { new string[0] });
        }

        public void Stop()
        {
            service.Call("OnStop");
        }

        public bool MainThreadAlive
        {
            get { return service.MainThreadAlive; }
        }

        /// <summary>
        /// The event log entries so far, oldest first, as "id message"; an entry still being written is left out.
        /// </summary>
        public List<string> Events()
        {
            string strLog = Path.Combine(Folder, "log", "Application");
            if (!Directory.Exists(strLog))
                return new List<string>();
            return Directory.GetFiles(strLog, "*.log").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f))).Select(f => File.ReadAllLines(f)).Where(lines => lines.Length > 6)
                .Select(lines => lines[0].Substring("InstanceID: ".Length) + " " + string.Join("\n", lines.Skip(6)).Trim().TrimEnd((char)0)).ToList();
        }

        public List<int> EventIds()
        {
            return Events().Select(e => int.Parse(e.Split(' ')[0])).ToList();
        }

        /// <summary>
        /// The alert as the management group file holds it now; the file may be mid-write, so this retries.
        /// </summary>
        public XElement AlertInGroup(string id)
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    return XDocument.Load(Path.Combine(Folder, "localhost.xml")).Root.Elements("Alert").Single(e => (string)e.Attribute("Id") == id);
                }
                catch (Exception) when (i < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Waits up to a minute for the condition, then fails with the event log.
        /// </summary>
        public void WaitFor(Func<bool> condition)
        {
            DateTime dtEnd = DateTime.Now.AddSeconds(60);
            while (!condition())
            {
                Assert.True(DateTime.Now < dtEnd, "Timed out; events: " + string.Join(" | ", Events()));
                Thread.Sleep(100);
            }
        }

        public void WaitForEvent(int id)
        {
            WaitFor(() => EventIds().Contains(id));
        }

        public void Dispose()
        {
            if (domain != null)
                AppDomain.Unload(domain);
            Environment.CurrentDirectory = strStartFolder;
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// The real Service1, with OnStart and OnStop called as the service host calls them.
    /// </summary>
    public sealed class HostedService : MarshalByRefObject
    {
        private readonly Service1 service = new Service1();

        public void Call(string method, params object[] args)
        {
            typeof(ServiceBase).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }

        public bool MainThreadAlive
        {
            get { return ((Thread)typeof(Service1).GetField("tMainThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service)).IsAlive; }
        }
    }
}
