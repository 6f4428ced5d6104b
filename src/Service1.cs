/*
 * Runs as a Windows service that polls a management group's connector framework for alerts and
 * rewrites alert fields according to rules read from an XML file. OnStart starts ConnectorMain on
 * its own thread. ConnectorMain loads the app settings and the rule file, then calls CallMain
 * again and again; CallMain connects, finds or creates the connector and processes alerts in a
 * timed loop until it fails or the service stops. When CallMain fails, ConnectorMain moves through
 * the failover server list before it gives up. The bStopped flag ends every loop, and bProcessing
 * lets the file watcher's reload and the alert pass take turns over the shared rule lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Configuration;
using System.Threading;
using Microsoft.EnterpriseManagement;
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.ConnectorFramework;
using Microsoft.EnterpriseManagement.Monitoring;
using Microsoft.EnterpriseManagement.Common;
using System.Xml;
using Microsoft.EnterpriseManagement.Administration;
using Microsoft.EnterpriseManagement.Administration.Settings;

namespace AlertUpdaterService
{
    public partial class Service1 : ServiceBase
    {
        /// <summary>
        /// Thread that runs ConnectorMain. OnStop polls its IsAlive to learn when all work has
        /// ended.
        /// </summary>
        Thread tMainThread;

        /// <summary>
        /// Shared stop flag. The loops in ConnectorMain and CallMain read it. OnStop sets it, as do
        /// configuration load failures, connector creation or lookup failures, and the failover
        /// logic once the server list is used up. The loops only look at it between steps, so a
        /// stop waits for the current sleep or alert pass to finish.
        /// </summary>
        private bool bStopped = false;
        /// <summary>
        /// Turn-taking flag between the polling loop and the file watcher handler. The polling loop
        /// clears it at the start of each cycle and sets it while alerts are processed. The handler
        /// waits while it is set, then sets it during the reload, so the polling loop in turn waits
        /// before it reads the rule lists.
        /// </summary>
        private bool bProcessing = false;
        /// <summary>
        /// Name of the server CallMain connects to. It starts as the RootManagementServerName
        /// setting and is replaced by failover names in ConnectorMain, which keeps the configured
        /// name aside so it can switch back.
        /// </summary>
        private string strRootManagementServer = "";
        /// <summary>
        /// Kept as text. LoadServiceConfiguration checks that it parses as an integer, and CallMain
        /// parses it again to time its polling cycle.
        /// </summary>
        private string strPollingIntervalInSeconds = "";
        /// <summary>
        /// Full path of the XML rule file. LoadServiceConfiguration also splits it into folder and
        /// file name for the watcher.
        /// </summary>
        private string strConfigurationFilePath = "";
        /// <summary>
        /// Holds a single resolution state number despite the plural name. CallMain skips alerts
        /// whose state equals it, as well as alerts already in the global state.
        /// </summary>
        private string strExcludedResolutionStates = "";
        /// <summary>
        /// Gets one entry per element child of each AlertSource, in document order. Each entry
        /// holds rules separated by ';', and each rule holds its values separated by '=', e.g.
        /// "CustomField1=$ServerName$;Owner=Ops". CallMain takes the index of an alert's rule Id in
        /// scId and reads the entry at that index here, so the two lists line up only when each
        /// AlertSource has an Id attribute and exactly one element child.
        /// </summary>
        private StringCollection scPropertiesModify = new StringCollection();
        /// <summary>
        /// Rule Ids taken from the AlertSource Id attributes. CallMain searches them with IndexOf
        /// against each alert's MonitoringRuleId text, and when an Id appears twice the first match
        /// wins.
        /// </summary>
        private StringCollection scId = new StringCollection();
        private StringCollection scType = new StringCollection();
        private StringCollection scUserName = new StringCollection();
        private StringCollection scParamReplace = new StringCollection();
        /// <summary>
        /// Failover server names from the semicolon-separated FailoverMS setting, tried in order by
        /// ConnectorMain. A missing setting leaves the list empty, while an empty setting gives one
        /// empty name.
        /// </summary>
        private StringCollection scFailOverMS = new StringCollection();

        /// <summary>
        /// Resolution state written to every processed alert so that later passes skip it. The
        /// GlobalResolutionState attribute of ConnectorConfig overrides this default. The value is
        /// read with byte.Parse, so it must be a number from 0 to 255. For alerts without a
        /// matching rule that parse sits outside any per-alert catch, so a bad value ends CallMain
        /// and counts as a connection failure.
        /// </summary>
        private string strGlobalResolutionState = "251";

        /// <summary>
        /// Builds the event log and file watcher components. No work starts until OnStart.
        /// </summary>
        public Service1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns at once and leaves all work to ConnectorMain on a new thread, so the service
        /// control manager sees the start complete even when the management group is slow or cannot
        /// be reached. If ConnectorMain later gives up and returns, the thread ends but the service
        /// stays in the running state until it is stopped.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            // The flag is cleared here as well as in ConnectorMain, so a stop followed by a start
            // in the same process begins with it reset.
            bStopped = false;
            tMainThread = new Thread(new ThreadStart(ConnectorMain));
            tMainThread.Start();
        }

        /// <summary>
        /// Signals the worker through bStopped and blocks until the thread ends. The worker checks
        /// the flag only between sleeps. CallMain's cycle sleeps ten times, each for a tenth of the
        /// polling interval, before it looks again. With a 300 second interval, a stop can
        /// therefore take up to about 300 seconds plus the current alert pass. Intervals longer
        /// than the 15 minute wait below end in event 13 with the thread still running.
        /// </summary>
        protected override void OnStop()
        {
            try
            {

                // The loop gives up after 3600 checks at 250 ms each, about 15 minutes.
                int iMaxWaitCount = 3600;

                // Must be set before the wait loop, because the worker ends only after it sees
                // this flag.
                bStopped = true;

                //Wait for main thread to exit before exiting service
                int iWaitCount = 0;
                // Polled every 250 ms. The wait gives up on the 3601st check, when iWaitCount
                // passes iMaxWaitCount, and logs event 13 while the worker keeps running.
                while (tMainThread.IsAlive)
                {
                    Thread.Sleep(250);
                    iWaitCount++;
                    if (iWaitCount > iMaxWaitCount)
                    {
                        eventLogAlertUpdater.WriteEntry("Alert Updater Service Failed to Stop", EventLogEntryType.Error, 13);
                        return;
                    }
                }

                eventLogAlertUpdater.WriteEntry("Alert Updater Service Stopped Successfully", EventLogEntryType.Information, 10);
            }
            catch (Exception ex)
            {
                // Covers a failure of the wait itself, for example when tMainThread was never
                // created because OnStart did not run.
                eventLogAlertUpdater.WriteEntry("Alert Updater Service Failed to Stop: " + ex.Message.ToString(), EventLogEntryType.Error, 13);
            }
        }

        /// <summary>
        /// Reads app settings into fields and points the file watcher at the rules file. It returns
        /// false when a required setting is empty or a number is not numeric. A missing setting is
        /// null, so Length throws and the catch-all returns false.
        /// </summary>
        public bool LoadServiceConfiguration()
        {
            // Starts true and only the checks below set it false. One bad setting therefore fails
            // the result, while the later checks still run and log their own problems.
            bool bResult = true;

            //Get Failover MS Servers
            try
            {
                // Cleared so that a repeated call does not append the names a second time.
                scFailOverMS.Clear();
                string myStringFailoverMS = System.Configuration.ConfigurationManager.AppSettings.Get("FailoverMS");
                // Split on ';' keeps empty parts. For example, "ms1;ms2;" gives three names with
                // the last one empty, and ConnectorMain makes a failover attempt for each of them.
                string[] arrFO = myStringFailoverMS.Split(';');

                foreach (string strFO in arrFO)
                {
                    scFailOverMS.Add(strFO);
                }
            }
            catch
            { }

            try
            {
                strRootManagementServer = System.Configuration.ConfigurationManager.AppSettings.Get("RootManagementServerName");
                strPollingIntervalInSeconds = System.Configuration.ConfigurationManager.AppSettings.Get("PollingIntervalInSeconds");
                strConfigurationFilePath = System.Configuration.ConfigurationManager.AppSettings.Get("ConfigurationFilePath");
                strExcludedResolutionStates = System.Configuration.ConfigurationManager.AppSettings.Get("ExcludedResolutionStates");

                // Each empty or not numeric setting is logged with its own event ID, and the checks
                // continue so that all problems appear in one pass.
                if (strRootManagementServer.Length == 0)
                {
                    eventLogAlertUpdater.WriteEntry("RootManagementServer Configuration invalid - Check service configuration file for errors", EventLogEntryType.Error, 21);
                    bResult = false;
                }

                if (strPollingIntervalInSeconds.Length == 0)
                {
                    eventLogAlertUpdater.WriteEntry("PollingIntervalInSeconds Configuration invalid - Check service configuration file for errors", EventLogEntryType.Error, 22);
                    bResult = false;
                }

                // An empty value fails both this check and the one above, so it logs events 22 and
                // 23. Only the format is checked here: zero or negative values pass and reach
                // CallMain.
                int iPollingIntervalInSeconds;
                if (!Int32.TryParse(strPollingIntervalInSeconds, out iPollingIntervalInSeconds))
                {
                    eventLogAlertUpdater.WriteEntry("PollingIntervalInSeconds Configuration not numeric - Check service configuration file for errors", EventLogEntryType.Error, 23);
                    bResult = false;
                }

                if (strConfigurationFilePath.Length == 0)
                {
                    eventLogAlertUpdater.WriteEntry("ConfigurationFilePath Configuration invalid - Check service configuration file for errors", EventLogEntryType.Error, 24);
                    bResult = false;
                }

                if (strExcludedResolutionStates.Length == 0)
                {
                    eventLogAlertUpdater.WriteEntry("ExcludedResolutionStates Configuration invalid - Check service configuration file for errors", EventLogEntryType.Error, 25);
                    bResult = false;
                }

                // Only one number is accepted. A list such as "254,255" fails TryParse and logs
                // event 26.
                int iExcludedResolutionStates;
                if (!Int32.TryParse(strExcludedResolutionStates, out iExcludedResolutionStates))
                {
                    eventLogAlertUpdater.WriteEntry("ExcludedResolutionStates Configuration not numeric - Check service configuration file for errors", EventLogEntryType.Error, 26);
                    bResult = false;
                }

                //Setup Configuration File Watcher, so if we change the file content, we don't need to reset service
                string strFilePath = "";
                string strFileName = "";
                try
                {
                    strFilePath = strConfigurationFilePath.Substring(0, strConfigurationFilePath.LastIndexOf("\\"));
                    strFileName = strConfigurationFilePath.Substring(strConfigurationFilePath.LastIndexOf("\\") + 1);
                    fileSystemWatcherConfigFile.Path = strFilePath;
                    fileSystemWatcherConfigFile.Filter = strFileName;
                    // Events start only after Path and Filter are set. From then on, Changed
                    // reaches fileSystemWatcherConfigFile_Changed on a thread-pool thread, at the
                    // same time as the polling loop runs.
                    fileSystemWatcherConfigFile.EnableRaisingEvents = true;
                    eventLogAlertUpdater.WriteEntry("file path: " + strFilePath + ". File: " + strFileName, EventLogEntryType.SuccessAudit, 33);
                }
                catch (Exception ex)
                {
                    eventLogAlertUpdater.WriteEntry("Could not configure File Watcher, so will have to restart service if you change configuration file path: " + strFilePath + ". File: " + strFileName + ": " + (ex.InnerException ?? ex).ToString(), EventLogEntryType.Error, 33);
                }

            }
            catch (Exception ex)
            {
                eventLogAlertUpdater.WriteEntry("LoadServiceConfiguration() Catch All Failure: " + (ex.InnerException ?? ex).ToString(), EventLogEntryType.Error, 29);
                return false;
            }
            // The success entry is written only when every check passed. Otherwise the individual
            // error entries are the only record.
            if (bResult == true)
            {
                eventLogAlertUpdater.WriteEntry("Successfully Loaded Service Configuration", EventLogEntryType.Information, 20);
            }
            return bResult;
        }

        /// <summary>
        /// Loads the XML configuration file that enabled you to customiz the changes done to alert information. Includes Criteria and Properties to modify
        /// </summary>
        /// <returns></returns>
        private bool LoadAlertPropertiesToModify()
        {
            try
            {
                // Clears the lists filled below, so a reload from the file watcher replaces the
                // rules instead of adding to them. The clear happens before the file is checked,
                // so a failed reload leaves the lists empty.
                scId.Clear();
                scType.Clear();
                scPropertiesModify.Clear();
                scUserName.Clear();
            }
            catch
            { }

            try
            {
                // A missing file returns false. At startup that ends the service's work. A reload
                // from the watcher ignores the result and keeps the lists that were just cleared.
                if (!File.Exists(strConfigurationFilePath))
                {
                    eventLogAlertUpdater.WriteEntry("LoadAlertPropertiesToModify() Configuration File NOT found: " + strConfigurationFilePath, EventLogEntryType.Error, 35);
                    return false;
                }

                bool bID, bType, bUser;
                XmlDocument xmlDoc = new XmlDocument();
                XmlTextReader reader = new XmlTextReader(strConfigurationFilePath);
                // With XmlResolver set to null, the reader does not fetch external DTDs or
                // entities named in the file.
                reader.XmlResolver = null;
                try
                {
                    xmlDoc.Load(reader);
                }
                finally
                {
                    // The file is released even when it does not load, so it can be mended while
                    // the service runs.
                    reader.Close();
                }
                // Every ConnectorConfig element anywhere in the document is read, and if several
                // carry GlobalResolutionState, the last one in document order wins. The field is
                // not reset first, so removing the attribute and reloading keeps the earlier value
                // instead of going back to 251.
                XmlNodeList nodeListConfig = xmlDoc.DocumentElement.SelectNodes("//ConnectorConfig");

                XmlNodeList nodeListAlertSource;

                foreach (XmlNode xmlNodeConfig in nodeListConfig)
                {
                    foreach (XmlAttribute xmlAttribute in xmlNodeConfig.Attributes)
                    {
                        if (xmlAttribute.LocalName == "GlobalResolutionState")
                            strGlobalResolutionState = xmlAttribute.Value;
                    }
                }

                // Only AlertSource elements under ConnectorConfig/AlertSources count as rules, and
                // the leading // finds that path at any depth.
                nodeListAlertSource = xmlDoc.DocumentElement.SelectNodes("//ConnectorConfig/AlertSources/AlertSource");

                //Gather Alert Source nodes
                foreach (XmlNode xmlAlertSource in nodeListAlertSource)
                {
                    // The flags keep only the first attribute with each local name. For example,
                    // x:Id and Id on the same element add a single entry.
                    bID = false;
                    bUser = false;
                    bType = false;

                    foreach (XmlAttribute xmlAttribute in xmlAlertSource.Attributes)
                    {
                        if (xmlAttribute.LocalName == "Id" && bID == false)
                        {
                            // Compared later with the alert's MonitoringRuleId.ToString(), so the
                            // value must use the same text form: for a Guid, lowercase hex with
                            // hyphens and no braces. The comparison is case-sensitive, so an Id
                            // written with uppercase letters does not match.
                            scId.Add(xmlAttribute.Value);
                            bID = true;
                        }

                        if (xmlAttribute.LocalName == "Type" && bType == false)
                        {
                            scType.Add(xmlAttribute.Value);
                            bType = true;
                        }
                        if (xmlAttribute.LocalName == "UserName" && bUser == false)
                        {
                            scUserName.Add(xmlAttribute.Value);
                            bUser = true;
                        }
                    }

                    //Gather Triggers and Properties
                    foreach (XmlNode xmlPropsNode in xmlAlertSource.ChildNodes)
                    {
                        // Comments and text between the elements are not rules.
                        if (xmlPropsNode.NodeType != XmlNodeType.Element)
                            continue;
                        // Builds one entry for this child. Each grandchild element adds its
                        // attribute values in document order, joined by '=', and the grandchildren
                        // are joined by ';'. Attribute names are ignored, so order decides
                        // meaning: first the alert property, then the value, then an optional
                        // class Guid.
                        string strSearchPropertyCombo = "";
                        foreach (XmlNode xmlChildNode in xmlPropsNode.ChildNodes)
                        {
                            if (xmlChildNode.NodeType != XmlNodeType.Element)
                                continue;
                            foreach (XmlAttribute xmlAttribute in xmlChildNode.Attributes)
                            {
                                // An empty value becomes a single space so that its slot is kept.
                                // For example, Name="Owner" Value="" gives "Owner= =", which the
                                // trim below turns into "Owner= ", and that sets Owner to one
                                // space.
                                if (xmlAttribute.Value.Length < 1)
                                    strSearchPropertyCombo += " " + "=";
                                else
                                    strSearchPropertyCombo += xmlAttribute.Value + "=";
                            }

                            // TrimEnd drops every trailing '=', which removes the separator after
                            // the last value.
                            strSearchPropertyCombo = strSearchPropertyCombo.TrimEnd('=');
                            strSearchPropertyCombo += ";";
                        }
                        // Removes the final ';'. An element with no element children yields an
                        // empty entry, which CallMain skips.
                        strSearchPropertyCombo = strSearchPropertyCombo.TrimEnd(';');

                        scPropertiesModify.Add(strSearchPropertyCombo);

                    }

                }

                eventLogAlertUpdater.WriteEntry("Successfully Loaded Properties to Modify Configuration", EventLogEntryType.Information, 30);
                return true;
            }
            catch (Exception ex)
            {
                // Any XML or file error ends here. The lists keep whatever was read before the
                // failure.
                eventLogAlertUpdater.WriteEntry("LoadAlertPropertiesToModify() Catch all failure: " + (ex.InnerException ?? ex).ToString(), EventLogEntryType.Error, 39);
                return false;
            }
        }
        /// <summary>
        /// MAIN Loop for the Alert Updater connector
        /// </summary>
        public void ConnectorMain()
        {
            bStopped = false;
            try
            {
                // Configuration is loaded once per thread start. Later on, the watcher reloads
                // only the rule file, so changes to the app settings take effect only after a
                // restart.
                if (!LoadServiceConfiguration())
                {
                    eventLogAlertUpdater.WriteEntry("Failed in LoadServiceConfiguration(). Check event log for additional details. Exiting service", EventLogEntryType.Error, 51);
                    bStopped = true;
                    return;
                }

                if (!LoadAlertPropertiesToModify())
                {
                    eventLogAlertUpdater.WriteEntry("Failed in LoadAlertPropertiesToModify(). Check event log for additional details. Exiting service", EventLogEntryType.Error, 52);
                    bStopped = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                eventLogAlertUpdater.WriteEntry("Failed Loading configuration files. Check event log for additional details. Exiting service: " + (ex.InnerException ?? ex).ToString(), EventLogEntryType.Error, 53);
                bStopped = true;
                return;
            }
            // This timestamp is refreshed at the start of every pass, so after a failure it tells
            // how long the last connection lasted.
            DateTime dtLastModified = DateTime.Now;

            // Keeps the configured root name, because strRootManagementServer is overwritten as
            // ConnectorMain moves through the failover list.
            string strRootMS = strRootManagementServer;

            // Position in scFailOverMS for the next failover. It also keeps counting failures past
            // the end of the list.
            int iMSLookupCount = 0;

            // Becomes true once the list is used up, or at the first failure when there is no
            // list. A further failure while it is set stops the service's work.
            bool bFailedFinalAttempt = false;

            // Each pass is one connection attempt. CallMain blocks for as long as the connection
            // keeps working and returns false when it breaks.
            while (!bStopped)
            {
                // The pause also keeps reconnect attempts at least 10 seconds apart, so with no
                // failover list the second failure ends the work about 10 seconds after the first,
                // plus connection timeouts.
                Thread.Sleep(10000);// Sleep for 10 seconds to ensure no effect on disk or CPU utilization - perfmon report window counter = ~1% processor utilization

                //Reset MS server list position to reconnect to original root MS.
                if (dtLastModified < System.DateTime.Now.AddMinutes(-30.0))
                {
                    // More than 30 minutes since the previous pass began means the last connection
                    // ran for a while, so earlier failures are forgotten. The next attempt goes to
                    // the configured root, and the whole failover list is available again.
                    strRootManagementServer = strRootMS;
                    iMSLookupCount = 0;
                    bFailedFinalAttempt = false;
                }

                dtLastModified = DateTime.Now;

                //Call the main Section where we do all the work, when it returns false, try to connect and failover if necessary.

                if (!CallMain())
                {

                    //Failover Logic Here
                    if (scFailOverMS.Count > 0)
                    {
                        //Have reached end of list, reset MS name back to orignal and only retry orignal name
                        if (iMSLookupCount >= scFailOverMS.Count)
                        {
                            // Example with FailoverMS "ms1;ms2": a failure on the root moves to
                            // ms1 (index 0), and a failure on ms1 moves to ms2. A failure on ms2
                            // reaches the end of the list and returns to the root with
                            // bFailedFinalAttempt set. One more failure on the root then logs
                            // event 5011 and stops. That is four failures in a row, unless a
                            // connection lasts over 30 minutes in between.
                            strRootManagementServer = strRootMS;

                            if (bFailedFinalAttempt)
                            {
                                eventLogAlertUpdater.WriteEntry("Failed last attempt to reconnect MS list to Management Group. Fatal error check health of RMS/MS and restart service.", EventLogEntryType.Error, 5011);
                                bStopped = true;
                            }
                            bFailedFinalAttempt = true;
                        }
                        else
                        {
                            // iMSLookupCount is below Count in this branch, so the index is valid.
                            // It advances after each failure at the bottom of this block.
                            strRootManagementServer = scFailOverMS[iMSLookupCount];

                            eventLogAlertUpdater.WriteEntry("Changing connection to failover MS: " + strRootManagementServer + ". Will attempt to connect to new MS.", EventLogEntryType.Information, 5002);
                        }
                    }
                    else
                    {
                        //No other MS servers, other than root, so after a repeated failure stop. We can monitor service restart events.
                        if (bFailedFinalAttempt)
                        {
                            eventLogAlertUpdater.WriteEntry("Failed last attempt to reconnect to Management Group. Fatal error check health of RMS/MS and restart service.", EventLogEntryType.Error, 5010);
                            bStopped = true;

                        }
                        // The first failure only arms the flag. The next failure, about ten
                        // seconds later unless the 30 minute reset falls between them, stops the
                        // loop.
                        bFailedFinalAttempt = true;
                    }

                    // Incremented even without a failover list, where it has no effect. Past the
                    // end of the list it keeps the >= test true until the 30 minute reset.
                    iMSLookupCount++;

                }
                else
                {//Continue, as we broke the connection
                }

            }
        }
        /// <summary>
        /// Runs one connection: it connects to strRootManagementServer, finds or creates the
        /// connector by its fixed Guid, then repeats polling cycles until bStopped is set. It
        /// returns true only when that loop ends because of a stop. Every exception returns false,
        /// which ConnectorMain treats as a broken connection and answers with failover. Failures to
        /// create or look up the connector also set bStopped, so no reconnect follows them.
        /// </summary>
        private bool CallMain()
        {
            try
            {
                // The constructor connects to the SDK service on the named server. A server that
                // cannot be reached throws into the outer catch, which logs event 7012.
                ManagementGroup mg = new ManagementGroup(strRootManagementServer);
                eventLogAlertUpdater.WriteEntry("Successfully connected to SDK service on: " + strRootManagementServer, EventLogEntryType.Information, 50);

                // Establish connection to the connector framework
                ConnectorFrameworkAdministration cfa = mg.GetConnectorFrameworkAdministration();

                //Contruct or predefined GUID for our connector - Your ID change yours 
                Guid guidID = new Guid("{EAC9EF4A-6E51-4D23-BCC0-153CC733D659}");

                // This inner try separates MonitoringException, logged as event 7010, from other
                // errors, which the outer catch logs as event 7012. Both return false.
                try
                {
                    // Get our connector object by its known GUID
                    MonitoringConnector myConnector;

                    try
                    {
                        // Any failure of this lookup is taken to mean the connector does not exist
                        // yet and leads to the creation step below.
                        myConnector = cfa.GetMonitoringConnector(guidID);
                        eventLogAlertUpdater.WriteEntry("Successfully established connector connection", EventLogEntryType.Information, 55);
                    }
                    catch
                    {
                        myConnector = null;
                        eventLogAlertUpdater.WriteEntry("Could not locate Monitoring Connector. Will attempt to create connector.", EventLogEntryType.Information, 100);
                    }
                    // If our connector is not found in the connector framework, create and return it.
                    try
                    {

                        if (myConnector == null)
                        {
                            ConnectorInfo ci = new ConnectorInfo();
                            ci.Description = "Alert Updater Connector allows for updating of fields from the alert values";
                            ci.DisplayName = "Alert Updater Connector";
                            ci.Name = "Alert Updater connector";
                            // Setup registers the connector under the same Guid that the lookup
                            // uses, so later runs and reconnects find it instead of creating
                            // another one.
                            myConnector = cfa.Setup(ci, guidID);

                            //This creates folder structure for connector
                            myConnector.Initialize();
                            eventLogAlertUpdater.WriteEntry("Successfully created Alert Updater Connector.", EventLogEntryType.Information, 119);

                        }
                    }
                    catch (Exception ex)
                    {
                        eventLogAlertUpdater.WriteEntry("Failed to create connector Exiting: " + ex.Message.ToString(), EventLogEntryType.Error, 101);
                        // A creation failure is treated as fatal. bStopped ends ConnectorMain's
                        // loop after this return, so no failover server is tried.
                        bStopped = true;
                        return false;
                    }


                    //Reupdate connection
                    try
                    {
                        // Fetched again on both paths, so the loop below uses the object the
                        // framework now returns, including right after Setup and Initialize.
                        myConnector = cfa.GetMonitoringConnector(guidID);
                    }
                    catch (Exception ex)
                    {
                        eventLogAlertUpdater.WriteEntry("Failed to get monitoring connector Exiting: " + ex.Message.ToString(), EventLogEntryType.Error, 102);
                        bStopped = true;
                        return false;
                    }

                    int iIterationCount = 0;
                    // Fallback used only if the setting no longer parses, since
                    // LoadServiceConfiguration has already rejected values that are not numeric.
                    int iPollingIntervalInSeconds = 10;

                    try
                    {
                        iPollingIntervalInSeconds = Int32.Parse(strPollingIntervalInSeconds);
                    }
                    catch
                    {
                        iPollingIntervalInSeconds = 10;
                    }

                    int iPollingCounter = 0;
                    // Turns seconds into the sleep per step: ten steps of interval*100 ms make one
                    // interval. For example, 30 seconds gives 3000 ms per step and 30000 ms per
                    // cycle. Zero gives no pause at all. A negative setting makes Thread.Sleep
                    // throw, which ends the connection as a failure.
                    iPollingIntervalInSeconds = iPollingIntervalInSeconds * 100;
                    while (!bStopped)
                    {

                        // Cleared at the start of each cycle, so a file watcher reload waiting in
                        // its own loop can take its turn during the sleeps below.
                        bProcessing = false;

                        iPollingCounter = 0;
                        // Sleeping in ten steps lets a reload that starts mid-cycle hold this
                        // thread after the current step. bStopped is not checked until the whole
                        // cycle has passed.
                        while (iPollingCounter < 10)
                        {
                            Thread.Sleep(iPollingIntervalInSeconds);
                            iPollingCounter++;
                            while (bProcessing)
                            {//wait for processing to finish
                                // Sleep for 1/10 second to ensure no effect on disk or CPU utilization - perfmon report window counter = ~1% processor utilization
                                Thread.Sleep(100);
                            }
                        }
                        // Set before the rule lists are read, so a reload that fires now waits
                        // until the next cycle clears the flag.
                        bProcessing = true;



                        iIterationCount++;
                        // Logs event 700 on every eleventh cycle: the counter reaches 11, passes
                        // 10 and goes back to 0. With a 60 second interval that is about once
                        // every 11 minutes.
                        if (iIterationCount > 10)
                        {
                            iIterationCount = 0;
                            eventLogAlertUpdater.WriteEntry("Processing Alerts Now. Connected to: " + strRootManagementServer, EventLogEntryType.Information, 700);
                        }

                        //Connect
                        string strWebConsole = "not found";
                        // Looked up on every cycle. If the lookup fails, the text "not found"
                        // remains and becomes the start of any $WebConsoleURL$ value.
                        try
                        {
                            strWebConsole = mg.GetAdministration().Settings.GetDefaultValue(NotificationServer.WebAddresses.WebConsole);
                        }
                        catch { }

                        // Returns the alerts currently queued for this connector. An empty batch
                        // skips both acknowledgements and the processing loop.
                        ReadOnlyCollection<ConnectorMonitoringAlert> cma = myConnector.GetMonitoringAlerts();

                        if (cma.Count > 0)
                        {
                            // Acknowledging tells the connector framework that the batch was
                            // received, so later GetMonitoringAlerts calls move on to newer
                            // alerts. This happens before processing, so the batch counts as
                            // received even if processing stops partway.
                            myConnector.AcknowledgeMonitoringAlerts(cma);
                        }


                        foreach (ConnectorMonitoringAlert alert in cma)
                        {
                            try
                            {
                                // Int32.Parse runs for every alert. If either setting fails to
                                // parse, the catch lets the alert through to processing.
                                if (alert.ResolutionState == Int32.Parse(strExcludedResolutionStates) || alert.ResolutionState == Int32.Parse(strGlobalResolutionState))
                                {//If already modified, then skip modification. Not that it matters, ideal for testing though on set Resolution State to set desire field on first run through
                                    continue;
                                }
                            }
                            catch
                            { }


                            // The index found in scId also picks the rule entry in
                            // scPropertiesModify. A result of -1 sends the alert to the branch
                            // that only stamps the global state.
                            int iPropertyToModify = scId.IndexOf(alert.MonitoringRuleId.ToString());

                            if (iPropertyToModify >= 0)
                            {
                                try
                                {
                                    // Name used for $ServerName$ and for the related-object test.
                                    // It is NetbiosComputerName, or the monitoring object's
                                    // display name when that is empty or cannot be read.
                                    string strComputerName = "";

                                    try
                                    {
                                        strComputerName = alert.NetbiosComputerName;
                                    }
                                    catch { }
                                    try
                                    {
                                        // A null NetbiosComputerName makes Length throw, and the
                                        // catch below then falls back to the display name, just as
                                        // for an empty name.
                                        if (strComputerName.Length < 1)
                                            strComputerName = alert.MonitoringObjectDisplayName;

                                    }
                                    catch
                                    {
                                        try
                                        {
                                            strComputerName = alert.MonitoringObjectDisplayName;
                                        }
                                        catch
                                        { }
                                    }

                                    // Stamped first, so the alert is marked even when no rule sets
                                    // a state; a ResolutionState rule below overrides it. A value
                                    // outside 0 to 255 throws into the catch that logs event 710
                                    // and skips this alert's update.
                                    alert.ResolutionState = byte.Parse(strGlobalResolutionState);

                                    // Each part is one rule, such as "CustomField2=$Severity$" or
                                    // "Owner=Ops=<class guid>".
                                    string[] strArgs = scPropertiesModify[iPropertyToModify].Split(';');

                                    foreach (string strArg in strArgs)
                                    {
                                        // Parts: [0] is the alert property to set, [1] is the
                                        // value or token, and [2] is an optional class Guid. Any
                                        // parts after [2] are ignored.
                                        string[] strKeyValue = strArg.Split('=');
                                        // A source without property rules gives one empty entry,
                                        // which sets nothing.
                                        if (strKeyValue.Length < 2)
                                            continue;

                                        //Check if extra search paramater is available and containts GUID then continue, other wise do normal
                                        if (strKeyValue.Length > 2 && strKeyValue[2].Length > 5)
                                        {
                                            // Part [2] must parse as a Guid. Otherwise new Guid
                                            // throws, and the catch that logs event 710 abandons
                                            // this alert, including its update. A part [2] of five
                                            // characters or fewer is ignored, and the rule then
                                            // applies without the test.
                                            MonitoringClassCriteria mcc = new MonitoringClassCriteria("Id = '" + new Guid(strKeyValue[2]).ToString() + "'");
                                            // mcResults[0] below throws when no class has that Id,
                                            // with the same result as a bad Guid.
                                            ReadOnlyCollection<MonitoringClass> mcResults = mg.GetMonitoringClasses(mcc);

                                            ReadOnlyCollection<MonitoringObject> moResults = mg.GetMonitoringObjects(mcResults[0]);

                                            bool bFound = false;

                                            // The rule applies only if the computer name equals
                                            // the display name of some object related to some
                                            // instance of the class.
                                            foreach (MonitoringObject MObject in moResults)
                                            {
                                                ReadOnlyCollection<MonitoringObject> RelatedObjectsList = MObject.GetRelatedMonitoringObjects();
                                                foreach (MonitoringObject RelatedMObject in RelatedObjectsList)
                                                {
                                                    if (strComputerName == RelatedMObject.DisplayName)
                                                    {
                                                        bFound = true;
                                                    }
                                                }
                                            }
                                            if (!bFound)
                                            {
                                                // No match skips only this rule. The entry's other
                                                // rules still run.
                                                continue;
                                            }
                                        }
                                        string strPropertyValue = strKeyValue[1];

                                        #region Perform Substitution
                                        ///////////////////////////Perform Substution////////////////////////////////////////

                                        if (strPropertyValue[0] == '$' && strPropertyValue[strPropertyValue.Length - 1] == '$')
                                        {
                                            // Only a value that is exactly one token is replaced.
                                            // "$Severity$" becomes the alert's severity. "Sev
                                            // $Severity$" starts with 'S', so it is kept as
                                            // literal text. An unknown token such as "$Foo$"
                                            // matches no case and is also kept, as is a lone "$".
                                            switch (strPropertyValue)
                                            {
                                                case "$ServerName$":
                                                    try
                                                    {
                                                        // Uses the computer name chosen above rather than
                                                        // reading a property here, so it includes the
                                                        // display name fallback.
                                                        strPropertyValue = strPropertyValue.Replace("$ServerName$", strComputerName);
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$ServerName$", ("Null value"));
                                                    }

                                                    break;
                                                case "$WebConsoleURL$":
                                                    try
                                                    {
                                                        // %7b and %7d are the percent-encoded braces around
                                                        // the alert Id, giving the web console address
                                                        // followed by ?DisplayMode=Pivot&AlertID=%7b<alert
                                                        // id>%7d.
                                                        strPropertyValue = strPropertyValue.Replace("$WebConsoleURL$", strWebConsole + "?DisplayMode=Pivot&AlertID=%7b" + alert.Id + "%7d");
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$WebConsoleURL$", ("Null value"));
                                                    }
                                                    break;
                                                case "$Category$":
                                                    try
                                                    {
                                                        // This case and the ones after it share one form:
                                                        // ToString on the alert property, or the text "Null
                                                        // value" when the property is null and ToString
                                                        // throws.
                                                        strPropertyValue = strPropertyValue.Replace("$Category$", alert.Category.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$Category$", ("Null value"));
                                                    }
                                                    break;
                                                case "$ConnectorId$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$ConnectorId$", alert.ConnectorId.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$ConnectorId$", ("Null value"));
                                                    }
                                                    break;
                                                case "$ConnectorStatus$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$ConnectorStatus$", alert.ConnectorStatus.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$ConnectorStatus$", ("Null value"));
                                                    }
                                                    break;
                                                case "$Context$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$Context$", alert.Context.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$Context$", ("Null value"));
                                                    }
                                                    break;
                                                case "$CustomField1$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField1$", alert.CustomField1.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField1$", ("Null value"));
                                                    }
                                                    break;
                                                case "$CustomField10$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField10$", alert.CustomField10.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField10$", ("Null value"));
                                                    }
                                                    break;
                                                case "$CustomField2$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField2$", alert.CustomField2.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField2$", ("Null value"));
                                                    }
                                                    break;
                                                case "$CustomField3$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField3$", alert.CustomField3.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField3$", ("Null value"));
                                                    }
                                                    break;
                                                case "$CustomField4$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField4$", alert.CustomField4.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField4$", ("Null value"));
                                                    }
                                                    break;
                                                case "$CustomField5$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField5$", alert.CustomField5.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField5$", ("Null value"));
                                                    }
                                                    break;
                                                case "$CustomField6$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField6$", alert.CustomField6.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField6$", ("Null value"));
                                                    }
                                                    break;
                                                case "$CustomField7$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField7$", alert.CustomField7.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField7$", ("Null value"));
                                                    }
                                                    break;
                                                case "$CustomField8$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField8$", alert.CustomField8.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField8$", ("Null value"));
                                                    }
                                                    break;
                                                case "$CustomField9$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField9$", alert.CustomField9.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$CustomField9$", ("Null value"));
                                                    }
                                                    break;
                                                case "$Description$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$Description$", alert.Description.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$Description$", ("Null value"));
                                                    }
                                                    break;
                                                case "$Id$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$Id$", alert.Id.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$Id$", ("Null value"));
                                                    }
                                                    break;
                                                case "$IsMonitorAlert$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$IsMonitorAlert$", alert.IsMonitorAlert.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$IsMonitorAlert$", ("Null value"));
                                                    }
                                                    break;
                                                case "$LastModified$":
                                                    try
                                                    {
                                                        // Date values use the default ToString, which
                                                        // formats by the current culture, so the text
                                                        // depends on the regional settings of the service
                                                        // account.
                                                        strPropertyValue = strPropertyValue.Replace("$LastModified$", alert.LastModified.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$LastModified$", ("Null value"));
                                                    }
                                                    break;
                                                case "$LastModifiedBy$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$LastModifiedBy$", alert.LastModifiedBy.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$LastModifiedBy$", ("Null value"));
                                                    }
                                                    break;
                                                case "$LastModifiedByNonConnector$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$LastModifiedByNonConnector$", alert.LastModifiedByNonConnector.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$LastModifiedByNonConnector$", ("Null value"));
                                                    }
                                                    break;
                                                case "$MaintenanceModeLastModified$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MaintenanceModeLastModified$", alert.MaintenanceModeLastModified.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MaintenanceModeLastModified$", ("Null value"));
                                                    }
                                                    break;
                                                case "$ManagementGroup$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$ManagementGroup$", alert.ManagementGroup.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$ManagementGroup$", ("Null value"));
                                                    }
                                                    break;
                                                case "$ManagementGroupId$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$ManagementGroupId$", alert.ManagementGroupId.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$ManagementGroupId$", ("Null value"));
                                                    }
                                                    break;
                                                case "$ManagementGroupName$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$ManagementGroupName$", alert.ManagementGroupName.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$ManagementGroupName$", ("Null value"));
                                                    }
                                                    break;
                                                case "$MonitoringClassId$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringClassId$", alert.MonitoringClassId.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringClassId$", ("Null value"));
                                                    }
                                                    break;
                                                case "$MonitoringObjectDisplayName$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringObjectDisplayName$", alert.MonitoringObjectDisplayName.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringObjectDisplayName$", ("Null value"));
                                                    }
                                                    break;
                                                case "$MonitoringObjectFullName$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringObjectFullName$", alert.MonitoringObjectFullName.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringObjectFullName$", ("Null value"));
                                                    }
                                                    break;
                                                case "$MonitoringObjectHealthState$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringObjectHealthState$", alert.MonitoringObjectHealthState.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringObjectHealthState$", ("Null value"));
                                                    }
                                                    break;
                                                case "$MonitoringObjectId$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringObjectId$", alert.MonitoringObjectId.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringObjectId$", ("Null value"));
                                                    }
                                                    break;
                                                case "$MonitoringObjectInMaintenanceMode$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringObjectInMaintenanceMode$", alert.MonitoringObjectInMaintenanceMode.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringObjectInMaintenanceMode$", ("Null value"));
                                                    }
                                                    break;
                                                case "$MonitoringObjectName$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringObjectName$", alert.MonitoringObjectName.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringObjectName$", ("Null value"));
                                                    }
                                                    break;
                                                case "$MonitoringObjectPath$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringObjectPath$", alert.MonitoringObjectPath.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringObjectPath$", ("Null value"));
                                                    }
                                                    break;
                                                case "$MonitoringRuleId$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringRuleId$", alert.MonitoringRuleId.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$MonitoringRuleId$", ("Null value"));
                                                    }
                                                    break;
                                                case "$Name$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$Name$", alert.Name.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$Name$", ("Null value"));
                                                    }
                                                    break;
                                                case "$NetbiosComputerName$":
                                                    try
                                                    {
                                                        // This token reads the property directly, unlike
                                                        // $ServerName$, so it has no display name fallback.
                                                        strPropertyValue = strPropertyValue.Replace("$NetbiosComputerName$", alert.NetbiosComputerName.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$NetbiosComputerName$", ("Null value"));
                                                    }
                                                    break;
                                                case "$NetbiosDomainName$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$NetbiosDomainName$", alert.NetbiosDomainName.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$NetbiosDomainName$", ("Null value"));
                                                    }
                                                    break;
                                                case "$Owner$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$Owner$", alert.Owner.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$Owner$", ("Null value"));
                                                    }
                                                    break;
                                                case "$Parameters$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$Parameters$", alert.Parameters.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$Parameters$", ("Null value"));
                                                    }
                                                    break;
                                                case "$PrincipalName$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$PrincipalName$", alert.PrincipalName.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$PrincipalName$", ("Null value"));
                                                    }
                                                    break;
                                                case "$Priority$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$Priority$", alert.Priority.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$Priority$", ("Null value"));
                                                    }
                                                    break;
                                                case "$ProblemId$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$ProblemId$", alert.ProblemId.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$ProblemId$", ("Null value"));
                                                    }
                                                    break;
                                                case "$RepeatCount$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$RepeatCount$", alert.RepeatCount.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$RepeatCount$", ("Null value"));
                                                    }
                                                    break;
                                                case "$ResolutionState$":
                                                    try
                                                    {
                                                        // Gives the state held in memory, which by now is
                                                        // the global state stamped above, not the state the
                                                        // alert arrived with.
                                                        strPropertyValue = strPropertyValue.Replace("$ResolutionState$", alert.ResolutionState.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$ResolutionState$", ("Null value"));
                                                    }
                                                    break;
                                                case "$ResolvedBy$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$ResolvedBy$", alert.ResolvedBy.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$ResolvedBy$", ("Null value"));
                                                    }
                                                    break;
                                                case "$Severity$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$Severity$", alert.Severity.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$Severity$", ("Null value"));
                                                    }
                                                    break;
                                                case "$SiteName$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$SiteName$", alert.SiteName.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$SiteName$", ("Null value"));
                                                    }
                                                    break;
                                                case "$StateLastModified$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$StateLastModified$", alert.StateLastModified.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$StateLastModified$", ("Null value"));
                                                    }
                                                    break;
                                                case "$TicketId$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$TicketId$", alert.TicketId.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$TicketId$", ("Null value"));
                                                    }
                                                    break;
                                                case "$TimeAdded$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$TimeAdded$", alert.TimeAdded.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$TimeAdded$", ("Null value"));
                                                    }
                                                    break;
                                                case "$TimeRaised$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$TimeRaised$", alert.TimeRaised.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$TimeRaised$", ("Null value"));
                                                    }
                                                    break;
                                                case "$TimeResolutionStateLastModified$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$TimeResolutionStateLastModified$", alert.TimeResolutionStateLastModified.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$TimeResolutionStateLastModified$", ("Null value"));
                                                    }
                                                    break;
                                                case "$TimeResolved$":
                                                    try
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$TimeResolved$", alert.TimeResolved.ToString());
                                                    }
                                                    catch
                                                    {
                                                        strPropertyValue = strPropertyValue.Replace("$TimeResolved$", ("Null value"));
                                                    }
                                                    break;

                                            }
                                        }
                                        #endregion

                                        //Truncate if value is higher then 255 chars.
                                        if (strPropertyValue.Length > 255)
                                        {
                                            // A value longer than 255 characters is cut to its
                                            // first 254. For example, a 300 character value keeps
                                            // 254, while a value of exactly 255 is left as it is.
                                            try
                                            {
                                                strPropertyValue = strPropertyValue.Remove(254);
                                            }
                                            catch { }
                                        }

                                        #region Set Alert Property
                                        ///////////////////////Set ALert Property///////////////////////////////
                                        switch (strKeyValue[0])
                                        {
                                            // Property names match case-sensitively, and any name
                                            // not listed here is ignored without a log entry.
                                            // ResolutionState is trimmed and parsed as a byte, and
                                            // a value that does not parse leaves the global state
                                            // in place.
                                            case "ResolutionState":
                                                try
                                                {
                                                    alert.ResolutionState = byte.Parse(strPropertyValue.Trim());
                                                }
                                                catch
                                                { }
                                                break;
                                            case "CustomField1":
                                                alert.CustomField1 = strPropertyValue;
                                                break;
                                            case "CustomField2":
                                                alert.CustomField2 = strPropertyValue;
                                                break;
                                            case "CustomField3":
                                                alert.CustomField3 = strPropertyValue;
                                                break;
                                            case "CustomField4":
                                                alert.CustomField4 = strPropertyValue;
                                                break;
                                            case "CustomField5":
                                                alert.CustomField5 = strPropertyValue;
                                                break;
                                            case "CustomField6":
                                                alert.CustomField6 = strPropertyValue;
                                                break;
                                            case "CustomField7":
                                                alert.CustomField7 = strPropertyValue;
                                                break;
                                            case "CustomField8":
                                                alert.CustomField8 = strPropertyValue;
                                                break;
                                            case "CustomField9":
                                                alert.CustomField9 = strPropertyValue;
                                                break;
                                            case "CustomField10":
                                                alert.CustomField10 = strPropertyValue;
                                                break;
                                            case "Owner":
                                                try
                                                {
                                                    alert.Owner = strPropertyValue;
                                                }
                                                catch
                                                { }
                                                break;
                                            case "TicketId":
                                                try
                                                {
                                                    alert.TicketId = strPropertyValue;
                                                }
                                                catch
                                                { }
                                                break;
                                            //////////////////////////////////////////
                                        }
                                        #endregion
                                    }//bottom of property loop
                                    try
                                    {//Used to address throttling SCOM hiccup on processing large amounts of alerts.
                                        // Logged as event 799 for every matched alert, just before
                                        // its update is sent.
                                        eventLogAlertUpdater.WriteEntry("Updating alert with changes now: " + alert.Name, EventLogEntryType.Information, 799);
                                        // Both branches clear ConnectorId before Update, so the
                                        // saved alert no longer names this connector.
                                        alert.ConnectorId = null;
                                        try
                                        {
                                            // Update saves the property changes together with the
                                            // comment in one call. A failure is logged as warning
                                            // 555, and processing moves on to the next alert.
                                            alert.Update("Alert Updater Service - Processed Alert with changes");
                                        }
                                        catch
                                        {
                                            eventLogAlertUpdater.WriteEntry("Update alert catch, however if SCOM 2012 ignore this, as appears ok. try build with latest SDK binaries", EventLogEntryType.Warning, 555);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        eventLogAlertUpdater.WriteEntry("Failed replacing Properties updating alert(ignore most cases): " + scPropertiesModify[iPropertyToModify] + " : " + (ex.InnerException ?? ex).ToString(), EventLogEntryType.Error, 711);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Reached when the rule entry cannot be applied, for example
                                    // because of a bad class Guid, a missing class or a state
                                    // outside the byte range. The alert is then left without an
                                    // update.
                                    eventLogAlertUpdater.WriteEntry("Failed parsing Properties: " + scPropertiesModify[iPropertyToModify] + ": " + ex.Message.ToString(), EventLogEntryType.Error, 710);
                                }



                            }
                            else
                            {
                                //Set to the global resolution state, we always need a non zero field set, so we can know it has been processed. 
                                // Keep in mind that also connector also sets the alert to match setting in the connector workflow certain circumstances. So we need a shotgun approach.
                                alert.ResolutionState = byte.Parse(strGlobalResolutionState);

                                alert.ConnectorId = null;
                                // Update errors for alerts without a rule are swallowed with no
                                // log entry, unlike the matched branch.
                                try
                                {
                                    alert.Update("Alert Updater Service - Processed Alert with no changes");
                                }
                                catch
                                { }

                            }
                        }
                        if (cma.Count > 0)
                        {
                            try
                            {
                                // Repeats the acknowledgement made before processing. Its errors
                                // are ignored, so a failure here does not end the connection.
                                myConnector.AcknowledgeMonitoringAlerts(cma);
                            }
                            catch { }
                        }

                    }//Bottom of polling interval while loop
                }
                catch (MonitoringException ex)
                {
                    // Returning false hands control back to ConnectorMain, which sleeps 10 seconds
                    // and reconnects, possibly to the next failover server.
                    eventLogAlertUpdater.WriteEntry("Service failed. Please restart service: " + ex.Message.ToString(), EventLogEntryType.Error, 7010);
                    return false;
                }

            }
            catch (Exception ex)
            {
                // Catches connection errors from the ManagementGroup constructor and any exception
                // inside the loop that is not a MonitoringException. One example is the byte.Parse
                // of a global state outside 0 to 255 for an alert without a rule.
                eventLogAlertUpdater.WriteEntry("Service failed. Please restart service: " + ex.Message.ToString(), EventLogEntryType.Error, 7012);
                return false;
            }
            // Reached only when bStopped ends the polling loop, so ConnectorMain's loop ends as
            // well.
            return true;
        }

        /// <summary>
        /// Reloads the rule file when the watcher reports a write. It runs on a thread-pool thread
        /// alongside the polling loop and takes turns with that loop through bProcessing rather
        /// than a lock. A single save commonly raises several Changed events, so the file may be
        /// reloaded more than once, and each reload clears and refills the lists. Only the rule
        /// file is reloaded; the app settings keep the values read at startup.
        /// </summary>
        private void fileSystemWatcherConfigFile_Changed(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Waits for the polling loop to finish its alert pass; the loop clears the flag at
                // the top of each cycle, so the wait normally lasts at most the rest of the
                // current pass. If CallMain has returned with the flag set, the wait lasts until a
                // new connection starts its first cycle.
                while (bProcessing)
                {//wait for main loop to settle, so reloading configuration file doesn't corrupt list.
                    // Sleep for 1/10 second to ensure no effect on disk or CPU utilization - perfmon report window counter = ~1% processor utilization
                    Thread.Sleep(100);
                }
                // Holding the flag makes the polling loop wait between its sleep steps, so no
                // alert pass reads the lists while they are being cleared and refilled.
                bProcessing = true;

                eventLogAlertUpdater.WriteEntry("Detected Change in configuration file reloading.", EventLogEntryType.Information, 31);

                try
                {
                    // The result is ignored. A failed reload logs its own event and leaves the
                    // lists empty or partly filled, and the service keeps running with them. With
                    // empty lists, every alert goes to the branch that only stamps the global
                    // state.
                    LoadAlertPropertiesToModify();
                }
                catch
                { }
                //Restart main loop
                bProcessing = false;

            }
            catch (Exception ex)
            {
                eventLogAlertUpdater.WriteEntry("Problem Reloading configuration file Please restart service: " + (ex.InnerException ?? ex).ToString(), EventLogEntryType.Error, 32);
                // The flag is cleared here as well, so an error after it was set does not leave
                // the polling loop waiting.
                bProcessing = false;
            }
        }
    }
}
