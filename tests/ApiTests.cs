/*
 * Drives the Api that Program.CreateApi builds through its JSON-string methods and checks each
 * answer, the lines the Host wrote, the files in the log folder and the registry. xUnit makes a
 * new instance of the class for each test, so every test gets its own StringWriter, Api and
 * ToolFramework, and History and Lines start empty. ExecuteTest runs the staged tools on the
 * thread pool, so the run tests sleep until a tool is running and poll with WaitFor until a record
 * or a final status appears. The tool tests expect tools.json to list CrashTool twice, first with
 * "pass" and then with no argument, and expect Locales/en-US.json beside the binaries.
 */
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
using System.Threading;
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
        // The two entries of tools.json: CrashTool with an argument, and without.
        private static readonly Guid Passing = new Guid("82e50b27-b26c-4c6c-9865-e3b6e3de2550");
        private static readonly Guid Crashing = new Guid("be56f4e2-0656-47bf-9441-5d1c4dc02b85");
        /// <summary>
        /// GetTestExecutionStatus is compared as whole JSON text, and Json.NET writes an enum as
        /// its number by default, so the status strings must be built the same way to match.
        /// </summary>
        private static readonly string Running = JsonConvert.SerializeObject(Status.Running);

        /// <summary>
        /// Collects every line the Host writes: the director calls and the events that CreateApi
        /// subscribes.
        /// </summary>
        private StringWriter output = new StringWriter();
        private Api api;

        public ApiTests()
        {
            api = Program.CreateApi(new Host(output));
        }

        /// <summary>
        /// Empty entries are dropped, so a writer with nothing in it gives an empty array, which
        /// the Assert.Empty checks need.
        /// </summary>
        private string[] Lines
        {
            get { return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries); }
        }

        /// <summary>
        /// A Guid prints in its hyphenated form, so wrapping it in quotes gives the JSON string
        /// that the Api's id arguments take.
        /// </summary>
        private static string Quoted(Guid id)
        {
            return "\"" + id + "\"";
        }

        /// <summary>
        /// The id goes in as a string. The instance matters only to GetTestInstanceLogData, so the
        /// calls to GetTestLogData pass 0.
        /// </summary>
        private static string Window(Guid id, int instance, DateTime start, DateTime end)
        {
            return JsonConvert.SerializeObject(new SureCheckComServer.Packets.TestResultRequest { Id = id.ToString(), Instance = instance, StartTime = start, EndTime = end });
        }

        private static string WarrantyCodeRequest(string failureId, Guid testId)
        {
            return JsonConvert.SerializeObject(new SureCheckComServer.Packets.WarrantyCodeRequest { FailureId = failureId, TestId = testId });
        }

        /// <summary>
        /// GetHistory is parsed again on each read, so each access sees the records added so far,
        /// and two reads in one assertion can differ while a run is still going.
        /// </summary>
        private DisplayedHistoryRecord2[] History
        {
            get { return JsonConvert.DeserializeObject<DisplayedHistoryRecord2[]>(api.GetHistory()); }
        }

        /// <summary>
        /// Waits up to 30 seconds and then fails the test, so a run that never ends shows up as a
        /// failure.
        /// </summary>
        private static void WaitFor(Func<bool> done)
        {
            Assert.True(SpinWait.SpinUntil(done, 30000));
        }

        [Fact]
        public void WatchersGetTheirIdWithTheNextTaskStatusChange()
        {
            // The new watcher's id comes back as a JSON string. An unknown property gives a string
            // that starts with InvalidProperty_Unknown_, and registering a watcher writes nothing,
            // so Lines stays empty.
            var id = JsonConvert.DeserializeObject<string>(api.AddWatcher("\"TaskStatus\""));
            Assert.StartsWith("\"InvalidProperty_Unknown_", api.AddWatcher("\"Unknown\""));
            Assert.Equal("\"new\"", api.GetPropertyValue("\"TaskStatus\""));
            Assert.Empty(Lines);

            api.PostTask("{\"Arguments\":\"-fastsystemtests\",\"Enabled\":true}");

            // Only the TaskStatus watcher is notified, by its id, with the new value as a JSON
            // string, "new" becoming "enabled".
            Assert.Equal(new[] { "event COMPropertyUpdate " + id + " TaskStatus \"enabled\"" }, Lines);
            Assert.Equal("null", api.GetPropertyValue("\"Unknown\""));
        }

        [Fact]
        public void TestApiFillsTheTestObject()
        {
            // The answer does not echo the request: V3 is replaced and V4 is filled in.
            Assert.Equal("{\"V3\":\"C#\",\"V4\":[\"Some data\"]}", api.TestApi("{\"V3\":\"JavaScript\"}"));
        }

        [Fact]
        public void FastSystemTestTasksDecideTheTaskStatus()
        {
            // A task without -fastsystemtests leaves TaskStatus at "new" and is not listed by
            // GetTasks.
            api.PostTask("{\"Arguments\":\"-other\",\"Enabled\":true}");
            Assert.Equal("new", api.TaskStatus);
            Assert.Equal("[]", api.GetTasks());

            // PostTask answers with the stored task, and its Id is the key for UpdateTask and
            // GetTask below.
            var task = JsonConvert.DeserializeObject<TaskRequest>(api.PostTask("{\"Arguments\":\"-fastsystemtests\",\"Enabled\":true}"));
            Assert.Equal("enabled", api.TaskStatus);
            Assert.Equal(task.Id, JsonConvert.DeserializeObject<TaskRequest[]>(api.GetTasks()).Single().Id);

            api.UpdateTask("{\"Id\":\"" + task.Id + "\",\"Enabled\":false}");
            Assert.Equal("disabled", api.TaskStatus);
            Assert.False(JsonConvert.DeserializeObject<TaskRequest>(api.GetTask("\"" + task.Id + "\"")).Enabled);
            // An id that matches no task gives JSON null rather than an error.
            Assert.Equal("null", api.GetTask("\"unknown\""));
        }

        [Fact]
        public void HpsaIsInstalledWhileItsRegistryKeyExists()
        {
            Assert.Equal("false", api.HpsaIsInstalled());
            // Needs write access to the local machine hive. The finally block removes the key
            // again, because the first assertion expects it to be absent on every run.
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

            // Each field reaches the director in order, and the Host prints the booleans as True.
            Assert.Equal(new[] { "director SendFeedback True clear results", "director SendEvent info page True ok" }, Lines);
        }

        [Fact]
        public void LanguageLocaleAndSettings()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;

            try
            {
                // SetLanguage answers with the language it set. The finally block restores en-US
                // because SystemInfo.Instance is shared, and Language picks the strings file that
                // later tests read.
                Assert.Equal("\"fr-FR\"", api.SetLanguage("\"fr-FR\""));
                Assert.Equal("\"fr-FR\"", api.GetLanguage());

                // No strings file for fr-FR: the locale falls back to en-US.
                Assert.Equal(File.ReadAllText(Path.Combine(folder, "Locales", "en-US.json")), JsonConvert.DeserializeObject<string>(api.GetLocale()));
            }
            finally
            {
                api.SetLanguage("\"en-US\"");
            }

            // GetSettings writes the Settings object out again with Json.NET, so the text follows
            // its formatting and not the layout of settings.json.
            Assert.Equal("{\"ToolsPath\":\"tools.json\"}", api.GetSettings());
        }

        [Fact]
        public void AboutTheApplication()
        {
            var locale = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Locales", "en-US.json")));

            // The version compared is the one of the assembly that holds SystemInfo, in its
            // four-part form.
            Assert.Equal("\"" + typeof(SystemInfo).Assembly.GetName().Version + "\"", api.GetVersionNumber());
            Assert.Equal("false", api.IsTimeToUpdate());
            // IsUWP looks for "WindowsApps" in the base folder, so this holds only outside such an
            // install.
            Assert.Equal("false", api.IsUwp());
            // Expects the current language to resolve to en-US.json, which it does for en-US or
            // for any language without its own strings file.
            Assert.Equal(JsonConvert.SerializeObject((string)locale["ApplicationName"]), api.GetApplicationName());
            Assert.Equal(JsonConvert.SerializeObject((string)locale["ApplicationPurpose"]), api.GetApplicationPurpose());
        }

        [Fact]
        public void PlatformAndSystemInformationAreThisMachines()
        {
            // Expects MachineName before OperatingSystem, each compared as literal text.
            Assert.Equal("{\"MachineName\":\"" + Environment.MachineName + "\",\"OperatingSystem\":\"" + Environment.OSVersion + "\"}", api.GetPlatformInfo());
            // Json.NET writes each KeyValuePair item with Key and Value fields.
            Assert.Contains("{\"Key\":\"Computer name\",\"Value\":\"" + Environment.MachineName + "\"}", api.GetSystemInformation());
        }

        [Fact]
        public void WindowControlsRaiseTheirEvents()
        {
            // SetTextFlowDirection echoes its request. Each control raises exactly its own event
            // once, in the order called, and LeftToRight false raises the right-to-left event.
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
            // Puts a known file in the shared Logs folder so the zip has an entry to look for.
            File.WriteAllText(Path.Combine(SystemInfo.Instance.LogPath, "export.log"), "line");

            // The Host's save dialog answers Logs.zip in the current folder. UIController deletes
            // any earlier zip there first, because ZipFile.CreateFromDirectory throws when the
            // target file exists.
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
            // Standard error is read to its end before WaitForExit, so a full pipe cannot block
            // the crashing process.
            var error = crashing.StandardError.ReadToEnd();

            passing.WaitForExit();
            crashing.WaitForExit();

            Assert.Equal(0, passing.ExitCode);
            Assert.NotEqual(0, crashing.ExitCode);
            Assert.Contains("IndexOutOfRangeException", error);
        }

        [Fact]
        public void TheCatalogueIsToolsJsonByGroup()
        {
            // LoadTests keeps the order of tools.json, with Passing first.
            Assert.Equal(new[] { Passing, Crashing }, JsonConvert.DeserializeObject<ToolStatus[]>(api.LoadTests()).Select(t => t.Id));
            Assert.Equal("[{\"Name\":\"CrashTool\",\"Tests\":[\"" + Passing + "\",\"" + Crashing + "\"]}]", api.LoadTestGroups());
            // The second entry's Arguments is an empty string, not null.
            Assert.Equal(new[] { "pass", "" }, JsonConvert.DeserializeObject<ToolPacket[]>(api.GetToolAbout()).Select(t => t.Arguments));
        }

        [Fact]
        public void LoadTestsShowsTheSelection()
        {
            // Loading comes first because staging looks ids up in the loaded list. An id that is
            // not there makes StageTest answer false.
            api.LoadTests();

            Assert.Equal("true", api.StageTest(Quoted(Crashing)));
            Assert.Equal("false", api.StageTest(Quoted(Guid.NewGuid())));
            api.SetTestInstance("{\"Id\":\"" + Crashing + "\",\"Instance\":3}");
            // Loading again keeps Staged and Instances, because Load reuses the status that has
            // the same id.
            var tools = JsonConvert.DeserializeObject<ToolStatus[]>(api.LoadTests());
            Assert.Equal(new[] { false, true }, tools.Select(t => t.Staged));
            Assert.Equal(new[] { 1, 3 }, tools.Select(t => t.Instances));

            api.UnstageTest(Quoted(Crashing));
            Assert.False(JsonConvert.DeserializeObject<ToolStatus[]>(api.LoadTests())[1].Staged);
        }

        [Fact]
        public void StagedToolsRunAndLeaveTheirRecordsAndLogs()
        {
            var start = DateTime.Now;
            api.LoadTests();
            api.StageTest(Quoted(Passing));
            api.StageTest(Quoted(Crashing));

            // ExecuteTest sets Running before it queues the work, so the next read already sees
            // Running.
            api.ExecuteTest();
            Assert.Equal(Running, api.GetTestExecutionStatus());
            // The pause lets the Passing tool start, because FireTestEvent writes to the tool's
            // input and log only while the running record has that test id.
            Thread.Sleep(1000);
            api.FireTestEvent("{\"Id\":\"" + Passing + "\",\"Data\":\"go\"}");
            WaitFor(() => api.GetTestExecutionStatus() != Running);

            // Neither Cancel nor Abort was called, so the run ends Completed. Passing runs before
            // Crashing, in list order.
            Assert.Equal(JsonConvert.SerializeObject(Status.Completed), api.GetTestExecutionStatus());
            Assert.Equal(Passing, History.Single(r => r.Passed).TestId);
            var failed = History.Single(r => !r.Passed);
            Assert.Equal(Crashing, failed.TestId);
            Assert.NotNull(failed.FailureId);
            Assert.Contains("IndexOutOfRangeException", JsonConvert.DeserializeObject<string>(api.GetTestLogDetail(Quoted(failed.Id))));

            var end = DateTime.Now;
            // Every log line starts with its time. The window from start to end takes in all of
            // Passing's lines, and the "go" written by FireTestEvent is expected to be the last.
            Assert.EndsWith(" go", JsonConvert.DeserializeObject<string[]>(api.GetTestLogData(Window(Passing, 0, start, end))).Last());
            // A window that ends when the test began holds none of the run's lines, so the answer
            // is an empty list.
            Assert.Equal("[]", api.GetTestLogData(Window(Passing, 0, start.AddHours(-1), start)));
            Assert.Contains("IndexOutOfRangeException", api.GetTestInstanceLogData(Window(Crashing, 1, start, end)));
            // Crashing ran only one instance, so instance 2 has no runs and no lines.
            Assert.Equal("[]", api.GetTestInstanceLogData(Window(Crashing, 2, start, end)));
        }

        [Fact]
        public void CancelLetsTheRunningInstanceEndAndStartsNoOther()
        {
            api.LoadTests();
            api.StageTest(Quoted(Passing));
            api.SetTestInstance("{\"Id\":\"" + Passing + "\",\"Instance\":2}");

            api.ExecuteTest();
            Thread.Sleep(1000);
            // Cancel changes only the status and leaves the running tool alone. The loop in Run
            // checks the status before each instance, so the second of the two instances never
            // starts.
            api.CancelTest();
            Assert.Equal(JsonConvert.SerializeObject(Status.Cancelled), api.GetTestExecutionStatus());

            WaitFor(() => History.Length > 0);
            // Leaves time in which a second instance would have added a record, so Single proves
            // that none did.
            Thread.Sleep(6000);
            Assert.True(History.Single().Passed);
        }

        [Fact]
        public void AbortEndsTheRunningTool()
        {
            api.LoadTests();
            api.StageTest(Quoted(Passing));

            api.ExecuteTest();
            Thread.Sleep(1000);
            // Abort kills the running process, whose exit code is then not 0, so its record fails.
            api.AbortTest();
            Assert.Equal(JsonConvert.SerializeObject(Status.Aborted), api.GetTestExecutionStatus());

            WaitFor(() => History.Length > 0);
            Assert.False(History.Single().Passed);
            Assert.True(History.Single().EndTime - History.Single().StartTime < TimeSpan.FromSeconds(4));
        }

        [Fact]
        public void FailedAndPassedRunsGiveTheirCodes()
        {
            api.LoadTests();
            api.StageTest(Quoted(Passing));
            // Passing runs twice and Crashing once, so exactly one record fails.
            api.SetTestInstance("{\"Id\":\"" + Passing + "\",\"Instance\":2}");
            api.StageTest(Quoted(Crashing));
            api.ExecuteTest();
            WaitFor(() => api.GetTestExecutionStatus() != Running);

            var failureId = History.Single(r => !r.Passed).FailureId;
            var request = WarrantyCodeRequest(failureId, Crashing);
            var code = JsonConvert.DeserializeObject<string>(api.GetWarrantyCode(request));
            // The warranty code begins with the FailureId, and submitting it gives the same code
            // and makes one director call.
            Assert.StartsWith(failureId, code);
            Assert.Equal(JsonConvert.SerializeObject(code), api.SubmitWarrantyCode(request));
            Assert.Equal("director SubmitWarrantyCode " + code, Lines.Single());
            var png = Convert.FromBase64String(JsonConvert.DeserializeObject<string>(api.GetQRCode(request)));
            // The QR code is base64 text of a PNG image, checked by the first four bytes of the
            // PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            // GetPassID answers the id of the Passing record that ended last, out of its two
            // passing runs.
            Assert.Equal(Quoted(History.Where(r => r.Passed).OrderBy(r => r.EndTime).Last().Id), api.GetPassID(Quoted(Passing)));
        }

        [Fact]
        public void OnlyAFailureOfTheTestInTheHistoryHasACode()
        {
            api.LoadTests();
            api.StageTest(Quoted(Crashing));
            api.ExecuteTest();
            WaitFor(() => History.Length > 0);

            // Neither a failure id that matches no record nor a real failure id paired with the
            // wrong test gives a code.
            Assert.Equal("null", api.GetWarrantyCode(WarrantyCodeRequest("0001DEADBEEF", Crashing)));
            Assert.Equal("null", api.GetWarrantyCode(WarrantyCodeRequest(History.Single().FailureId, Passing)));
            Assert.Equal("null", api.SubmitWarrantyCode(WarrantyCodeRequest("0001DEADBEEF", Crashing)));
            Assert.Empty(Lines);
            // A test that has no passing run has no pass id.
            Assert.Equal("null", api.GetPassID(Quoted(Crashing)));
        }

        [Fact]
        public void TestPagePartsComeFromToolsJson()
        {
            api.LoadTests();

            // The Html and Javascript of a tools.json entry come back as JSON strings.
            Assert.Equal("\"<p>Waits 5 seconds, then crashes.</p>\"", api.GetTestHtml(Quoted(Crashing)));
            Assert.Equal("\"console.log('CrashTool, crash');\"", api.GetTestJavascript(Quoted(Crashing)));
        }

        [Fact]
        public void PageErrorsAndTracesGoToFrameworkLog()
        {
            // The page's exception is logged under the source "User Interface" with its message.
            // Both calls append to framework.log in the shared folder, so only its last two lines
            // are checked.
            api.PostTestException(JsonConvert.SerializeObject(new Exception("page broke")));
            api.PostTrace("{\"Source\":\"page\",\"Message\":\"traced\"}");

            var lines = File.ReadAllLines(Path.Combine(SystemInfo.Instance.LogPath, "framework.log"));
            Assert.EndsWith(" User Interface: page broke", lines[lines.Length - 2]);
            Assert.EndsWith(" page: traced", lines.Last());
        }
    }
}
