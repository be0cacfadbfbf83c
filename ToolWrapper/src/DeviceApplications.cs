/*
 * Holds the three path lists that ListAppsOnDevice builds from the /data/app, /system/app and
 * /system/framework prefixes. The lists are stored exactly as passed in, without copying.
 */
using System.Collections.Generic;

namespace ToolWrapper
{
    public class DeviceApplications
    {
        public DeviceApplications(List<string> userApps, List<string> systemApps, List<string> frameworkApps)
        {
            UserApps = userApps;
            SystemApps = systemApps;
            FrameworkApps = frameworkApps;
        }

        public List<string> UserApps { get; private set; }

        public List<string> SystemApps { get; private set; }

        public List<string> FrameworkApps { get; private set; }
    }
}
