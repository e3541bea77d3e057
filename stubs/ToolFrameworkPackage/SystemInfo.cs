// Stand-in for the test framework package (no registry serves it): what the program knows of this machine.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Group = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>>;
using Item = System.Collections.Generic.KeyValuePair<string, string>;

namespace ToolFrameworkPackage
{
    public interface ISystemInfo
    {
        ApplicationVersion ApplicationVersion { get; }
        bool IsDeveloperFlag { get; }
    }

    public class SystemInfo : ISystemInfo
    {
        public static SystemInfo Instance { get; } = new SystemInfo();

        public ApplicationVersion ApplicationVersion { get; } = new ApplicationVersion();

        public string Language { get; set; } = CultureInfo.CurrentUICulture.Name == "" ? "en-US" : CultureInfo.CurrentUICulture.Name;

        public bool IsUWP
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.Contains("WindowsApps"); }
        }

        public bool IsDeveloperFlag
        {
            get { return Environment.GetCommandLineArgs().Contains("-developer"); }
        }

        public string MachineName
        {
            get { return Environment.MachineName; }
        }

        public string OperatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }

        public string LogPath
        {
            get { return Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs")).FullName; }
        }

        public List<KeyValuePair<string, List<Group>>> LocalizedSystemInfo
        {
            get
            {
                var computer = new List<Item>
                {
                    new Item("Computer name", MachineName),
                    new Item("Operating system", OperatingSystem),
                    new Item("64-bit operating system", Environment.Is64BitOperatingSystem.ToString()),
                };
                var hardware = new List<Item>
                {
                    new Item("Processor count", Environment.ProcessorCount.ToString()),
                    new Item("Memory of the process", Process.GetCurrentProcess().WorkingSet64 / (1024 * 1024) + " MB"),
                };

                return new List<KeyValuePair<string, List<Group>>>
                {
                    new KeyValuePair<string, List<Group>>("System", new List<Group> { new Group("Computer", computer), new Group("Hardware", hardware) }),
                };
            }
        }
    }
}
