using Example;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SureCheck.Models;
using SureCheckComServer;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ToolFrameworkPackage;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each job through the Api as the example builds it. One class, so that the tests, which share
    /// SystemInfo.Instance, the registry and the log folder, run one after another.
    /// </summary>
    public class ApiTests
    {
        private StringWriter output = new StringWriter();
        private Api api;

        public ApiTests()
        {
            api = Program.CreateApi(new Host(output));
        }

        private string[] Lines
        {
            get { return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries); }
        }

        [Fact]
        public void WatchersGetTheirIdWithTheNextTaskStatusChange()
        {
            var id = JsonConvert.DeserializeObject<string>(api.AddWatcher("\"TaskStatus\""));
            Assert.StartsWith("\"InvalidProperty_Unknown_", api.AddWatcher("\"Unknown\""));
            Assert.Equal("\"new\"", api.GetPropertyValue("\"TaskStatus\""));
            Assert.Empty(Lines);

            api.PostTask("{\"Arguments\":\"-fastsystemtests\",\"Enabled\":true}");

            Assert.Equal(new[] { "event COMPropertyUpdate " + id + " TaskStatus \"enabled\"" }, Lines);
            Assert.Equal("null", api.GetPropertyValue("\"Unknown\""));
        }

        [Fact]
        public void TestApiFillsTheTestObject()
        {
            Assert.Equal("{\"V3\":\"C#\",\"V4\":[\"Some data\"]}", api.TestApi("{\"V3\":\"JavaScript\"}"));
        }

        [Fact]
        public void FastSystemTestTasksDecideTheTaskStatus()
        {
            api.PostTask("{\"Arguments\":\"-other\",\"Enabled\":true}");
            Assert.Equal("new", api.TaskStatus);
            Assert.Equal("[]", api.GetTasks());

            var task = JsonConvert.DeserializeObject<TaskRequest>(api.PostTask("{\"Arguments\":\"-fastsystemtests\",\"Enabled\":true}"));
            Assert.Equal("enabled", api.TaskStatus);
            Assert.Equal(task.Id, JsonConvert.DeserializeObject<TaskRequest[]>(api.GetTasks()).Single().Id);

            api.UpdateTask("{\"Id\":\"" + task.Id + "\",\"Enabled\":false}");
            Assert.Equal("disabled", api.TaskStatus);
            Assert.False(JsonConvert.DeserializeObject<TaskRequest>(api.GetTask("\"" + task.Id + "\"")).Enabled);
            Assert.Equal("null", api.GetTask("\"unknown\""));
        }

        [Fact]
        public void HpsaIsInstalledWhileItsRegistryKeyExists()
        {
            Assert.Equal("false", api.HpsaIsInstalled());
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\HPSA").Dispose();

            try
            {
                Assert.Equal("true", api.HpsaIsInstalled());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\HPSA");
            }
        }

        [Fact]
        public void FeedbackAndPrivacyAnswerReachTheDirector()
        {
            api.SendCustomerFeedback("{\"Helpful\":true,\"Message\":\"clear\",\"SubContext\":\"results\"}");
            api.PrivacyDisclaimerEvent("{\"Level\":\"info\",\"Source\":\"page\",\"Accepted\":true,\"Comments\":\"ok\"}");

            Assert.Equal(new[] { "director SendFeedback True clear results", "director SendEvent info page True ok" }, Lines);
        }

        [Fact]
        public void LanguageLocaleAndSettings()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;

            try
            {
                Assert.Equal("\"fr-FR\"", api.SetLanguage("\"fr-FR\""));
                Assert.Equal("\"fr-FR\"", api.GetLanguage());

                // No strings file for fr-FR: the locale falls back to en-US.
                Assert.Equal(File.ReadAllText(Path.Combine(folder, "Locales", "en-US.json")), JsonConvert.DeserializeObject<string>(api.GetLocale()));
            }
            finally
            {
                api.SetLanguage("\"en-US\"");
            }

            Assert.Equal("{\"ToolsPath\":\"tools.json\"}", api.GetSettings());
        }

        [Fact]
        public void AboutTheApplication()
        {
            var locale = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Locales", "en-US.json")));

            Assert.Equal("\"" + typeof(SystemInfo).Assembly.GetName().Version + "\"", api.GetVersionNumber());
            Assert.Equal("false", api.IsTimeToUpdate());
            Assert.Equal("false", api.IsUwp());
            Assert.Equal(JsonConvert.SerializeObject((string)locale["ApplicationName"]), api.GetApplicationName());
            Assert.Equal(JsonConvert.SerializeObject((string)locale["ApplicationPurpose"]), api.GetApplicationPurpose());
        }

        [Fact]
        public void PlatformAndSystemInformationAreThisMachines()
        {
            Assert.Equal("{\"MachineName\":\"" + Environment.MachineName + "\",\"OperatingSystem\":\"" + Environment.OSVersion + "\"}", api.GetPlatformInfo());
            Assert.Contains("{\"Key\":\"Computer name\",\"Value\":\"" + Environment.MachineName + "\"}", api.GetSystemInformation());
        }

        [Fact]
        public void WindowControlsRaiseTheirEvents()
        {
            Assert.Equal("{\"LeftToRight\":true}", api.SetTextFlowDirection("{\"LeftToRight\":true}"));
            api.SetTextFlowDirection("{\"LeftToRight\":false}");
            api.FullScreen();
            api.RestoreDown();
            api.ZoomIn();
            api.ZoomOut();
            api.Shutdown();
            api.RedrawOverlay();

            Assert.Equal(new[] { "LeftToRightTextFlow", "RightToLeftTextFlow", "FullScreen", "RestoreDown", "ZoomIn", "ZoomOut", "ShutDown", "RedrawOverlay" }.Select(e => "event " + e), Lines);
        }

        [Fact]
        public void ExportLogsZipsTheLogFolder()
        {
            File.WriteAllText(Path.Combine(SystemInfo.Instance.LogPath, "export.log"), "line");

            Assert.Equal("true", api.ExportLogs());

            using (var zip = ZipFile.OpenRead(Path.Combine(Directory.GetCurrentDirectory(), "Logs.zip")))
            {
                Assert.Contains(zip.Entries, e => e.Name == "export.log");
            }
        }

        [Fact]
        public void CrashToolPassesWithAnArgumentAndCrashesWithout()
        {
            var tool = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CrashTool.exe");
            var passing = Process.Start(new ProcessStartInfo(tool, "pass") { UseShellExecute = false });
            var crashing = Process.Start(new ProcessStartInfo(tool) { UseShellExecute = false, RedirectStandardError = true });
            var error = crashing.StandardError.ReadToEnd();

            passing.WaitForExit();
            crashing.WaitForExit();

            Assert.Equal(0, passing.ExitCode);
            Assert.NotEqual(0, crashing.ExitCode);
            Assert.Contains("IndexOutOfRangeException", error);
        }
    }
}
