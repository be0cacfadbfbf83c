using System.Security.Principal;

namespace Utilities
{
    public static class AdminRightsHelper
    {
        /// <summary>
        /// True when the process runs with administrator rights (elevated under UAC).
        /// </summary>
        public static bool IsElevated()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
