/*
 * Runs the whole service through ServiceRun and judges it only from outside. Each test writes
 * settings, a rules file and a management group file, then starts the service. It waits for an
 * event id or a file state, then checks the logged ids and messages and the alerts left in
 * localhost.xml. Tests where the service should end on its own wait for MainThreadAlive to turn
 * false instead of calling Stop.
 */
using System.IO;
using System.Linq;
using Xunit;
using static AlertUpdaterService.Tests.ServiceRun;

namespace AlertUpdaterService.Tests
{
    /// <summary>
    /// One test for each job of the service, run as the service host runs it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartCreatesTheConnectorThenFindsItOnTheNextStart()
        {
            using (var run = new ServiceRun(Rules(""), Group("")))
            {
                run.Start();
                run.WaitForEvent(119);
                run.Stop();
                // Event 33 is filtered out here, yet Events()[3] must be the connect message. With
                // 20 and 30 at filtered indexes 0 and 1, exactly one 33 must come before the 50.
                Assert.Equal(new[] { 20, 30, 50, 100, 119, 10 }, run.EventIds().Where(id => id != 33));
                Assert.Equal("50 Successfully connected to SDK service on: localhost", run.Events()[3]);

                // The second Start unloads the first domain and reuses the same folder, so
                // localhost.xml and the log keep what the first run wrote; 119 must still occur
                // only once in that shared log.
                run.Start();
                run.WaitForEvent(55);
                Assert.Single(run.EventIds(), id => id == 119);
            }
        }

        [Fact]
        public void AlertsAreUpdatedByTheirRuleOrMarkedOrSkipped()
        {
            // Alert3 drops the default ResolutionState='0' so its '255' is not a duplicate
            // attribute, which would make the file unreadable. Alert4 turns that '0' into '251',
            // the rules' global state.
            string group = Group(Alert(Alert1, RuleA, "NetbiosComputerName='SRV01' TicketId='T-7'") + Alert(Alert2, RuleB)
                + Alert(Alert3, RuleA, "ResolutionState='255'").Replace("ResolutionState='0' ", "") + Alert(Alert4, RuleA).Replace("'0'", "'251'"));
            string rules = Rules(Source(RuleA, "CustomField1", "$ServerName$", "", "Owner", "Operations", "", "CustomField10", "$TicketId$", "", "TicketId", "$TicketId$-1", ""));
            using (var run = new ServiceRun(rules, group))
            {
                run.Start();
                // RuleB has no source in the rules file, and Alert2 is expected at 251 and
                // released from the connector without any 799 entry.
                run.WaitFor(() => (string)run.AlertInGroup(Alert2).Attribute("ResolutionState") == "251");
                run.Stop();

                var updated = run.AlertInGroup(Alert1);
                Assert.Equal("251", (string)updated.Attribute("ResolutionState"));
                Assert.Equal("SRV01", (string)updated.Attribute("CustomField1"));
                Assert.Equal("Operations", (string)updated.Attribute("Owner"));
                // The TicketId field keeps its rule value unsubstituted, while the same token in
                // CustomField10 takes the alert's T-7.
                Assert.Equal("$TicketId$-1", (string)updated.Attribute("TicketId"));
                Assert.Equal("T-7", (string)updated.Attribute("CustomField10"));
                // A null ConnectorId shows as a missing attribute because the stub's Update writes
                // each property with SetAttributeValue, which removes the attribute for null.
                Assert.Null(updated.Attribute("ConnectorId"));
                Assert.Null(run.AlertInGroup(Alert2).Attribute("ConnectorId"));
                Assert.Null(run.AlertInGroup(Alert2).Attribute("CustomField1"));
                Assert.Contains("799 Updating alert with changes now: Alert " + Alert1, run.Events());
                Assert.Single(run.EventIds(), id => id == 799);
                foreach (string skipped in new[] { Alert3, Alert4 })
                {
                    // Alert3 (255, excluded by the default setting) and Alert4 (already 251) keep
                    // their ConnectorId and are acknowledged, so the stub stops returning them
                    // until they change.
                    Assert.NotNull(run.AlertInGroup(skipped).Attribute("ConnectorId"));
                    Assert.NotNull(run.AlertInGroup(skipped).Attribute("AcknowledgedBy"));
                }
            }
        }

        [Fact]
        public void ClassFilterAppliesARuleOnlyToComputersRelatedToTheClass()
        {
            string group = Group(Alert(Alert1, RuleA, "NetbiosComputerName='SRV01'") + Alert(Alert2, RuleA, "NetbiosComputerName='SRV09'")
                + Alert(Alert3, RuleA, "MonitoringObjectDisplayName='SRV01'")
                + "<MonitoringClass Id='" + WindowsClass + "'><MonitoringObject DisplayName='Windows computers'><MonitoringObject DisplayName='SRV01' /></MonitoringObject></MonitoringClass>");
            string rules = Rules(Source(RuleA, "CustomField1", "all", "", "CustomField2", "windows", WindowsClass));
            using (var run = new ServiceRun(rules, group))
            {
                run.Start();
                run.WaitFor(() => run.EventIds().Count(id => id == 799) == 3);
                run.Stop();

                // GetMonitoringObjects gives Windows computers and GetRelatedMonitoringObjects the
                // nested SRV01. Alert1 matches through NetbiosComputerName, and Alert3, which has
                // none, through MonitoringObjectDisplayName; SRV09 is not related. The classless
                // CustomField1 still reaches Alert2, hence three 799 entries.
                Assert.Equal(new[] { "windows", null, "windows" }, new[] { Alert1, Alert2, Alert3 }.Select(id => (string)run.AlertInGroup(id).Attribute("CustomField2")));
                Assert.Equal("all", (string)run.AlertInGroup(Alert2).Attribute("CustomField1"));
            }
        }

        [Fact]
        public void WebConsoleUrlLinksToTheAlert()
        {
            using (var run = new ServiceRun(Rules(Source(RuleA, "CustomField1", "$WebConsoleURL$", "")), Group(Alert(Alert1, RuleA))))
            {
                run.Start();
                run.WaitForEvent(799);
                run.Stop();

                // %7b and %7d are the URL escapes of the braces around the alert id.
                Assert.Equal("http://console.test/OperationsManager?DisplayMode=Pivot&AlertID=%7b" + Alert1 + "%7d", (string)run.AlertInGroup(Alert1).Attribute("CustomField1"));
            }
        }

        [Fact]
        public void FailoverTriesTheServersInOrder()
        {
            using (var run = new ServiceRun(Rules(""), Group(""), "RootManagementServerName", "rms", "FailoverMS", "ms2;localhost"))
            {
                run.Start();
                run.WaitForEvent(119);
                run.Stop();

                Assert.Equal(new[] { "5002 Changing connection to failover MS: ms2. Will attempt to connect to new MS.",
                    "5002 Changing connection to failover MS: localhost. Will attempt to connect to new MS.",
                    "50 Successfully connected to SDK service on: localhost" }, run.Events().Where(e => e.StartsWith("50")));
            }
        }

        [Fact]
        public void FailoverGivesUpAfterTheListOrASecondFailure()
        {
            using (var run = new ServiceRun(Rules(""), Group(""), "RootManagementServerName", "rms", "FailoverMS", "ms2"))
            {
                run.Start();
                run.WaitFor(() => !run.MainThreadAlive);
                // id / 1000 == 5 keeps ids 5000 to 5999. With ms2 the only failover server, one
                // 5002 is followed by 5011 and the main thread ends.
                Assert.Equal(new[] { 5002, 5011 }, run.EventIds().Where(id => id / 1000 == 5));
            }
            using (var run = new ServiceRun(Rules(""), Group(""), "RootManagementServerName", "rms", "FailoverMS", null))
            {
                run.Start();
                run.WaitFor(() => !run.MainThreadAlive);
                Assert.Equal(new[] { 5010 }, run.EventIds().Where(id => id / 1000 == 5));
            }
        }

        [Fact]
        public void SavingTheRulesFileReloadsItWithoutARestart()
        {
            using (var run = new ServiceRun(Rules(Source(RuleA, "CustomField1", "old", "")), Group("")))
            {
                run.Start();
                run.WaitForEvent(119);
                File.WriteAllText(Path.Combine(run.Folder, "AlertUpdaterConfig.xml"), Rules(Source(RuleA, "CustomField1", "new", "")));
                // A 30 logged after a 31 must appear before any alert exists, so the alert can
                // only be handled under the reloaded rules.
                run.WaitFor(() => run.EventIds().SkipWhile(id => id != 31).Contains(30));
                string group = Path.Combine(run.Folder, "group.xml");
                File.WriteAllText(group, Group(Alert(Alert1, RuleA)));
                // localhost.xml is swapped for a finished file rather than written in place. This
                // group has no Connector element, and the stub finds alerts by their ConnectorId
                // attribute alone.
                File.Replace(group, Path.Combine(run.Folder, "localhost.xml"), null);
                run.WaitForEvent(799);
                run.Stop();

                Assert.Equal("new", (string)run.AlertInGroup(Alert1).Attribute("CustomField1"));
            }
        }

        [Fact]
        public void BadConfigurationIsLoggedAndEndsTheService()
        {
            using (var run = new ServiceRun(Rules(""), Group(""), "RootManagementServerName", "", "PollingIntervalInSeconds", "", "ConfigurationFilePath", "", "ExcludedResolutionStates", ""))
            {
                run.Start();
                run.WaitFor(() => !run.MainThreadAlive);
                Assert.Equal(new[] { 21, 22, 23, 24, 25, 26, 33, 51 }, run.EventIds());
            }
            using (var run = new ServiceRun(Rules(""), Group(""), "PollingIntervalInSeconds", null))
            {
                run.Start();
                run.WaitFor(() => !run.MainThreadAlive);
                Assert.Equal(new[] { 29, 51 }, run.EventIds());
            }
            using (var run = new ServiceRun(Rules(""), Group(""), "ConfigurationFilePath", ".\\missing.xml"))
            {
                run.Start();
                run.WaitFor(() => !run.MainThreadAlive);
                Assert.Equal(new[] { 33, 20, 35, 52 }, run.EventIds());
            }
        }

        [Fact]
        public void StopWaitsForTheMainThread()
        {
            using (var run = new ServiceRun(Rules(""), Group("")))
            {
                run.Start();
                run.WaitForEvent(119);
                run.Stop();

                // MainThreadAlive is read right after Stop returns, with no wait, so OnStop must
                // not return while the main thread still runs.
                Assert.False(run.MainThreadAlive);
                Assert.Equal(10, run.EventIds().Last());
            }
        }
    }
}
