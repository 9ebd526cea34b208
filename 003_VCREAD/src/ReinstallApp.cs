/*
 * Copies the region folder from App._VCComm at construction and passes it to the toolkit's driver
 * reinstall routine when Run is called.
 */
using System;


namespace VCREAD
{
    class ReinstallApp
    {
        private String reinstallRegionFolderCRM = String.Empty;

        public ReinstallApp(){
            this.reinstallRegionFolderCRM += App._VCComm.RegionFolderCRM;
        }

        public void Run(){
            MiteVelRecoveryToolkit.Services.ReinstallDrivers.reinstallAppProc(reinstallRegionFolderCRM);
        }
    }
}
