namespace AlertUpdaterService
{
    partial class Service1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.eventLogAlertUpdater = new System.Diagnostics.EventLog();
            this.fileSystemWatcherConfigFile = new System.IO.FileSystemWatcher();
            ((System.ComponentModel.ISupportInitialize)(this.eventLogAlertUpdater)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcherConfigFile)).BeginInit();
            // 
            // eventLogAlertUpdater
            // 
            this.eventLogAlertUpdater.EnableRaisingEvents = true;
            this.eventLogAlertUpdater.Log = "Application";
            this.eventLogAlertUpdater.Source = "AlertUpdaterService";
            // 
            // fileSystemWatcherConfigFile
            // 
            this.fileSystemWatcherConfigFile.NotifyFilter = ((System.IO.NotifyFilters)(System.IO.NotifyFilters.LastWrite));
            this.fileSystemWatcherConfigFile.Changed += new System.IO.FileSystemEventHandler(this.fileSystemWatcherConfigFile_Changed);
            // 
            // Service1
            // 
            this.ServiceName = "AlertUpdaterService";
            ((System.ComponentModel.ISupportInitialize)(this.eventLogAlertUpdater)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcherConfigFile)).EndInit();

        }

        #endregion

        private System.Diagnostics.EventLog eventLogAlertUpdater;
        private System.IO.FileSystemWatcher fileSystemWatcherConfigFile;
    }
}
