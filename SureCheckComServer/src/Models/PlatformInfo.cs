/*
 * Copies a SystemInfo's machine name and operating system into read-only properties, so their
 * values are fixed at construction.
 */
using Interfaces;
using ToolFrameworkPackage;

namespace SureCheckComServer.Models
{
    public class PlatformInfo : IPlatformInfo
    {
        public PlatformInfo(SystemInfo info)
        {
            MachineName = info.MachineName;
            OperatingSystem = info.OperatingSystem;
        }

        public string MachineName { get; }
        public string OperatingSystem { get; }
    }
}
