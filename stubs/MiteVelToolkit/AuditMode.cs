// Stand-in for the maker's toolkit class AuditMode: tells whether Windows runs in audit mode, from the
// system's setup flag HKLM\SYSTEM\Setup\AuditInProgress.
using Microsoft.Win32;

namespace MiteVel.Utilities.VCUtilities
{
    public static class AuditMode
    {
        public static bool InAudit()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\Setup"))
            {
                object value = key == null ? null : key.GetValue("AuditInProgress");
                return value is int && (int)value != 0;
            }
        }
    }
}
