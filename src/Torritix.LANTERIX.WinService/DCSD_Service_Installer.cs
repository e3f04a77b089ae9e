/*
 * Installs the Windows service described by this class. The constructor makes sure an Application
 * event log source exists before building the installers. It then adds a process installer that
 * runs the service as LocalSystem and a service installer set to delayed automatic start. When the
 * service installer finishes, its handler writes a summary of the service's settings to the event
 * log.
 */
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;
using System.Text;
using Torritix.LANTERIX.Core.Application_Constants;

namespace Torritix.LANTERIX.WinService
{
    using System.ComponentModel;

    /// <summary>
    /// RunInstaller(true) lets installer tools such as InstallUtil find this class and run its
    /// Installers collection.
    /// </summary>
    [RunInstaller(true)]
    public class DCSD_Service_Installer : Installer
    {
        /// <summary>
        /// Written to only by the AfterInstall handler, under the source set in the constructor.
        /// </summary>
        private readonly EventLog _eventLog;

        //Private Components
        private IContainer components;
        private ServiceProcessInstaller dcsdProcessInstaller;
        private ServiceInstaller dcsdInstaller;

        public DCSD_Service_Installer()
        {
            // The source is assigned before the existence check; WriteEntry needs that source to
            // be registered, which the following lines ensure.
            this._eventLog = new EventLog("Application");
            this._eventLog.Source = "DCSD_Service_Installer";
            if (!EventLog.SourceExists("DCSD_Service_Installer"))
            {
                EventLog.CreateEventSource("DCSD_Service_Installer", "Application");
            }

            // Runs after the event log is ready, because the AfterInstall handler wired here
            // writes to it.
            InitializeComponent();
        }
        private void dcsdInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            var builder = new StringBuilder();
            // Every value is read back from dcsdInstaller, so the log entry always matches what
            // InitializeComponent configured.
            builder.AppendLine("'" + this.dcsdInstaller.DisplayName + "' has been installed successfully.");
            builder.AppendLine("  Service Name:\t" + this.dcsdInstaller.ServiceName + ".");
            builder.AppendLine("  Description:\t" + this.dcsdInstaller.Description + ".");
            builder.AppendLine($"  Start Type:\t{this.dcsdInstaller.StartType}.");
            builder.AppendLine($"  Delayed Start:\t{this.dcsdInstaller.DelayedAutoStart}.");
            this._eventLog.WriteEntry(builder.ToString());
        }

        #region Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// The disposing.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.dcsdProcessInstaller = new ServiceProcessInstaller();
            this.dcsdInstaller = new ServiceInstaller();

            //
            // dcsdProcessInstaller
            //
            this.dcsdProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.dcsdProcessInstaller.Password = null;
            this.dcsdProcessInstaller.Username = null;

            //
            // dcsdInstaller
            //
            this.dcsdInstaller.DelayedAutoStart = true;
            this.dcsdInstaller.Description = "When this connected service is enabled, Torritix maintains support and service resources on this PC.";
            this.dcsdInstaller.DisplayName = "Torritix Connected Service Delivery";
            this.dcsdInstaller.ServiceName = ApplicationConstants.DCSDServiceName;
            this.dcsdInstaller.StartType = ServiceStartMode.Automatic;
            this.dcsdInstaller.AfterInstall += new InstallEventHandler(dcsdInstaller_AfterInstall);
            // DCSD_Service_Installer
            this.Installers.AddRange(
                new Installer[] { this.dcsdProcessInstaller, this.dcsdInstaller });
        }

        #endregion
    }
}
