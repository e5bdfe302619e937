/*
 * After an installation commits, starts the executable of the assembly holding this installer and
 * shows any launch error in a message box. The override stores the path before the base call
 * raises Committed, so the handler finds it set.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace Galsarix.Ics.Client.Config
{
    /// <summary>
    /// Provides a method for launching the Configuration when the ClientService has been installed.
    /// </summary>
    [RunInstaller(true)]
    public class AutoLaunchInstaller : Installer
    {
        #region Fields

        /// <summary>
        /// Null until the OnCommitted override runs.
        /// </summary>
        private string _configuratorLocation;

        #endregion

        #region Constructor

        public AutoLaunchInstaller()
        {
            this.Committed += new InstallEventHandler(this.OnCommitted);
        }

        #endregion

        #region Install Method Overrides

        protected override void OnCommitted(IDictionary savedState)
        {
            _configuratorLocation = Assembly.GetExecutingAssembly().Location;

            base.OnCommitted(savedState);
        }

        #endregion

        #region Event Handlers

        private void OnCommitted(object sender, InstallEventArgs installEventArgs)
        {
            try
            {
                // Failures are caught and shown as text instead of propagating out of the
                // Committed event.
                Process.Start(_configuratorLocation);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        #endregion
    }
}
