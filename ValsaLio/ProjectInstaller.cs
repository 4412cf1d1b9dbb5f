/*
 * Registers the ValsaLio Windows service for installutil, running as LocalSystem with automatic
 * start, and then starts it at once. The constructor builds the process and service installers.
 * Install lets the base class run them before it attempts the start.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace ValsaLio
{
    /// <summary>
    /// Needed for installutil to find and run this installer.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// The process installer sets the account and the service installer sets the name and start
        /// mode.
        /// </summary>
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;

        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.DisplayName = "DralaNix Auto Reports";
            this.serviceInstaller1.ServiceName = "ValsaLio";
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            //
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }
        private System.ComponentModel.IContainer components = null;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts the service right after it is installed. A start failure is logged under its own
        /// source and is not rethrown, so the install is not rolled back.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            // The name must match ServiceName in InitializeComponent, or the controller would
            // address a different service.
            ServiceController serviceController = new ServiceController("ValsaLio");
           
            try
            {
                // Start only requests the start and does not wait for the Running state.
                serviceController.Start();
            }
            catch (Exception ex)
            {
                //Log error
                string eventSource = "ValsaLio Installer";
                string logName = "Application";
                // The source is created on the first failure and reused on later ones.
                if (!EventLog.SourceExists(eventSource))
                {
                    EventLog.CreateEventSource(eventSource, logName);
                }
                EventLog eventLog = new EventLog();
                eventLog.Source = eventSource;
                eventLog.WriteEntry("The service could not be started. Please start the service manually. Error: " + ex.Message, EventLogEntryType.Error);
                eventLog.Dispose();
            }
            serviceController.Dispose();
        }
    }
}
