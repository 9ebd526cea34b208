using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Reflection;
using System.Windows;
using MiteVelToolkit.App;
using MiteVelToolkit.StateManager;

namespace MiteVel.CRM
{
    /// <summary>
    /// Bootstrapper for the recovery media wizard. It requests the disc drive lock while creating
    /// the shell and records the outcome in IsGetLock.
    /// </summary>
    public class VCCRMBootstrapper : BaseBootstrapper
    {
        #region Properties

        /// <summary>
        ///     true: Getted lock, false: Don't get lock
        /// </summary>
        public bool IsGetLock { get; set; }
        #endregion
        public VCCRMBootstrapper(string[] commandLineArguments)
            : base(commandLineArguments)
        {
            // Stays false until CreateShell requests the lock, so a shell that was never created
            // reads as not holding it.
            IsGetLock = false;
        }

        /// <summary>
        /// Configure catalog which was defined in there
        /// </summary>
        /// <param name="aggregateCatalog">Provide catalog for back ground process(agent)</param>
        protected override void ConfigureHostCatalogs(AggregateCatalog aggregateCatalog)
        {
            aggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(VCCRMBootstrapper).Assembly));
        }

        /// <summary>
        /// Configure the host, because many modules will run in the one module
        /// </summary>
        protected override void ConfigureHost()
        {
            // Tells the shared toolkit which host process is running.
            AppCore.HostProcess = VCHostProcess.CreateRecoveryMedia;
        }

        /// <summary>
        /// Create screen control
        /// </summary>
        /// <returns></returns>
        protected override Window CreateShell()
        {
            // A state manager is created here when none exists, so the lock calls below always
            // have one to use.
            if (null == AppCore.StateManager)
            {
                // Manual create state manager
                AppCore.StateManager = new MiteVelToolkit.StateManager.StateManager();
            }
            // Get locked state
            if (AppCore.StateManager.IsLocked(LockType.CDDVDopeation))
            {
                // Another holder has the disc drive lock, so no window is created and IsGetLock
                // stays false.
                return null;
            }
            // The window below is returned whether or not this request succeeds; IsGetLock keeps
            // the result.
            IsGetLock = AppCore.StateManager.RequestLock(this, LockType.CDDVDopeation);
            return Container.GetExportedValue<CreateRecoveryMediaMainWindow>();
        }
    }
}
