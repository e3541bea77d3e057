/*
 * Exposes one COM-visible object through which a script-side client drives tasks, tests, logs,
 * settings and window actions, with JSON text in both directions. Most public methods decode their
 * argument with Request, call a task controller, a framework controller, a UI controller or the
 * tool framework, unwrap an MVC action result with ProcessResponse, and encode the outcome with
 * Response. Window and text-flow actions do no work themselves; they raise events for a host that
 * subscribed to them. TaskStatus is the one watched state: task calls recompute it, and its setter
 * pushes the new value to the client through COMPropertyUpdate, tagged with the id that AddWatcher
 * handed out.
 */
using Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SureCheckComServer.Packets;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading.Tasks;
using SureCheck.Controllers;
using SureCheck.Models;
using ToolFrameworkPackage;

namespace SureCheckComServer
{
    /// <summary>
    /// Demands full trust from callers and is visible to COM. Each public method therefore takes
    /// and returns plain strings of JSON rather than typed objects.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public sealed class Api
    {
        #region ComInterop Helpers

        /// <summary>
        /// Maps each watcher id from AddWatcher to the property name it watches. Every call makes a
        /// fresh Guid, so keys never collide, but one property can appear under several ids.
        /// </summary>
        private Dictionary<Guid, string> watchers = new Dictionary<Guid, string>();

        public event EventHandler<COMUpdateEventArgs> COMPropertyUpdate;

        /// <summary>
        /// Builds the update for a changed property. It takes only the first watcher id registered
        /// for that name, so a property watched twice still sends one event with one id. The value
        /// is JSON-encoded, so "enabled" reaches the client as the quoted text "\"enabled\"".
        /// </summary>
        private void COMNotify(string propertyName, string value)
        {
            var id = watchers.Where(w => w.Value.Equals(propertyName)).Select(w => w.Key).FirstOrDefault();

            COMUpdateEventArgs eventArgs = new COMUpdateEventArgs()
            {
                Id = id,
                PropertyName = propertyName,
                Value = JsonConvert.SerializeObject(value),
            };

            COMPropertyUpdate?.Invoke(this, eventArgs);
        }

        #endregion COMInterop Helpers

        #region Properties 

        private string _taskStatus = "unknown";

        /// <summary>
        /// The setter always raises COMPropertyUpdate, even when the new value equals the old one.
        /// Task methods rely on this to push a fresh status after each call.
        /// </summary>
        public string TaskStatus
        {
            get
            {
                return _taskStatus;
            }

            set
            {
                _taskStatus = value;

                COMNotify("TaskStatus", _taskStatus);
            }
        }

        #endregion

        #region ComInterop Helpers

        /// <summary>
        /// Matches against the object's public properties, such as TaskStatus, using an ordinal,
        /// case-sensitive comparison. "taskstatus" is therefore rejected.
        /// </summary>
        private bool PropertyExists(string name)
        {
            PropertyInfo[] properties = this.GetType().GetProperties();

            foreach (var property in properties)
            {
                if (property.Name.Equals(name))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same lookup as PropertyExists, but returns the property's ToString text. It returns null
        /// when no property has that name.
        /// </summary>
        private string GetPropertyValueByName(string name)
        {
            PropertyInfo[] properties = this.GetType().GetProperties();

            foreach (var property in properties)
            {
                if (property.Name.Equals(name))
                {
                    return property.GetValue(this).ToString();
                }
            }

            return null;
        }

        #endregion COMInterop Helpers

        #region COM serialization and deserialization

        /// <summary>
        /// Any parse failure is swallowed and yields default(T): null for reference types and the
        /// default value for Guid. Callers then use that result directly.
        /// </summary>
        private T Request<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception)
            {
            }

            return default(T);
        }

        /// <summary>
        /// Returns "{}" both when ok is false and when serialization throws, so the client cannot
        /// tell those two cases apart. Serialization uses the payload's runtime type, so T does not
        /// limit which properties appear.
        /// </summary>
        private string Response<T>(T payload, bool ok = true)
        {
            if (ok)
            {
                try
                {
                    return JsonConvert.SerializeObject(payload);
                }
                catch (Exception)
                {
                }
            }

            return "{}";
        }

        /// <summary>
        /// Results that are not an ObjectResult, or that carry a null Value, become default(T). A
        /// Value of another type fails the cast and throws.
        /// </summary>
        private T ProcessResponse<T>(Microsoft.AspNetCore.Mvc.IActionResult actionResult)
        {
            var result = actionResult as Microsoft.AspNetCore.Mvc.ObjectResult;

            if (result == null || result.Value == null)
            {
                return default(T);
            }

            return (T)result.Value;
        }

        /// <summary>
        /// The await runs before the as-cast, so the finished action result is unwrapped by the
        /// same rules as ProcessResponse.
        /// </summary>
        private async Task<T> ProcessResponseAsync<T>(Task<Microsoft.AspNetCore.Mvc.IActionResult> func)
        {
            var result = await func as Microsoft.AspNetCore.Mvc.ObjectResult;

            if (result == null || result.Value == null)
            {
                return default(T);
            }

            return (T)result.Value;
        }

        #endregion COM serialization and deserialization

        /// <summary>
        /// Internal Controllers
        /// </summary>
        private TasksController tasksController;
        /// <summary>
        /// Both controllers are built once in the constructor and reused by every call.
        /// </summary>
        private HPSystemsTools.FrameworkController frameworkController;
        private HPSystemsTools.UIController uiController;

        /// <summary>
        /// Internal States
        /// </summary>
        private HPSystemsTools.Settings settings;
        private SureCheckComServer.Packets.SystemInformation localizedSystemInfo = new SureCheckComServer.Packets.SystemInformation();
        private ToolFrameworkPackage.ISystemInfo systemInfo;
        /// <summary>
        /// Used directly by the test-control methods, without a controller and without
        /// ProcessResponse.
        /// </summary>
        private IToolFramework toolFramework;

        /// <summary>
        /// Api Constructor
        /// </summary>
        /// <param name="mainWindow">IMainWindow.</param>
        /// <param name="userInterface">IUserInterface.</param>
        public Api(IMainWindow mainWindow, IUserInterface userInterface, ISystemInfo system, ISureCheckDirector director, HPSystemsTools.Settings settings, IToolFramework framework, ToolFrameworkPackage.ILocalizeContext localize)
        {
            // Stores the injected services first, because the FrameworkController built below
            // takes the same framework, settings, system info and localizer.
            systemInfo = system;
            toolFramework = framework;
            this.settings = settings;

            tasksController = new TasksController();
            frameworkController = new HPSystemsTools.FrameworkController(toolFramework, director, settings, system, localize);
            uiController = new HPSystemsTools.UIController(mainWindow, userInterface);

            // Writes the backing field rather than TaskStatus, so no update is raised during
            // construction.
            _taskStatus = GetTaskStatus();
        }

        /// <summary>
        /// Add watcher to com client properties.
        /// </summary>
        /// <param name="json">Name of the property to watch.</param>
        /// <returns>Watcher id -> string.</returns>
        public string AddWatcher(dynamic json)
        {
            
            // The id is created before validation so it can also appear in the rejection text, in
            // the form "InvalidProperty_<name>_<id>".
            Guid id = Guid.NewGuid();
            // The argument must be a JSON value, so a property name arrives quoted, e.g.
            // "\"TaskStatus\"".
            string name = Request<string>(json);

            if (PropertyExists(name))
            {
                watchers.Add(id, name);
                return Response<string>(id.ToString());
            }

            return Response<string>("InvalidProperty_"+name+"_"+id.ToString());
        }

        /// <summary>
        /// Get Property Value by Name.
        /// </summary>
        public string GetPropertyValue(dynamic json)
        {
            // An unknown name makes value null, which Response encodes as the JSON literal null.
            string name = Request<string>(json);
            string value = GetPropertyValueByName(name);

            return Response<string>(value);
        }

        /// <summary>
        /// Test API.
        /// </summary>
        /// <param name="json">Test object.</param>
        /// <returns>Updated test object -> string.</returns>
        public string TestApi(dynamic json)
        {
            // Deserializes the client's object, overwrites V3 and V4, and echoes it back. The
            // client can use this to check the JSON round trip.
            ITestApi test = Request<ITestApi>(json);

            test.V3 = "C#";
            test.V4 = new string[] { "Some data" };

            return Response<ITestApi>(test);
        }

        private string GetTaskStatus()
        {
            // Fetches tasks again and keeps only those whose Arguments contain "-fastsystemtests".
            // The Where is deferred, so the filter runs each time the sequence is enumerated.
            var tasks = ProcessResponse<IEnumerable<TaskResponse>>(tasksController.GetTasks("", false)).Where(t => ((TaskRequest)t).Arguments.Contains("-fastsystemtests"));

            return this.GetTaskStatus(tasks);
        }

        /// <summary>
        /// Reduces the filtered tasks to one word. No tasks gives "new", tasks that are all
        /// disabled give "disabled", and any enabled task gives "enabled". For example, two tasks
        /// with Enabled false and true give "enabled".
        /// </summary>
        private string GetTaskStatus(IEnumerable<TaskResponse> tasks)
        {
            if (tasks.Count() == 0)
            {
                return "new";
            }

            if (!tasks.Select(t => t.Enabled).Any(s => s))
            {
                return "disabled";
            }

            return "enabled";
        }

        /// <summary>
        /// Check if HPSA is installed.
        /// </summary>
        /// <returns>Returns True if hpsa is installed.</returns>
        public string HpsaIsInstalled()
        {
            // Returns the result of the IsInstalled check as JSON true or false.
            return this.Response<bool>(HPSystemsTools.HPSA.IsInstalled());
        }

        public string PostTask(dynamic json)
        {
            var request = Request<SureCheck.Models.TaskRequest>(json);
            var response = this.ProcessResponse<SureCheck.Models.TaskResponse>(this.tasksController.Post(request));

            // Status is recomputed after the Post, so the pushed value includes the new task.
            TaskStatus = GetTaskStatus();

            return Response<SureCheck.Models.TaskResponse>(response, true);
        }

        public string SendCustomerFeedback(dynamic json)
        {
            CustomerFeedbackRequest request = Request<CustomerFeedbackRequest>(json);

            // The controller's result is unwrapped but ignored; the client gets no feedback
            // outcome.
            this.ProcessResponse<SureCheck.Models.TaskResponse>(frameworkController.SendFeedback(request.Helpful, request.Message, request.SubContext));

            return Response<string>("");
        }

        public string GetTasks()
        {
            var tasks = ProcessResponse<IEnumerable<TaskResponse>>(tasksController.GetTasks("", false)).Where(t => ((TaskRequest)t).Arguments.Contains("-fastsystemtests"));

            // Reuses the list already fetched instead of querying again, so the status and the
            // returned tasks agree.
            TaskStatus = GetTaskStatus(tasks);

            return Response<IEnumerable<TaskResponse>>(tasks);
        }

        public string GetLocale()
        {
            var content = ProcessResponse<string>(frameworkController.GetLocale());

            return Response<string>(content);
        }

        public string GetTask(dynamic json)
        {
            string id = Request<string>(json);
            var response = this.ProcessResponse<SureCheck.Models.TaskResponse>(tasksController.Get(id, false));

            // Even a read refreshes TaskStatus and pushes an update to watchers.
            TaskStatus = GetTaskStatus();

            return Response<SureCheck.Models.TaskResponse>(response, true);
        }

        public string UpdateTask(dynamic json)
        {
            // The task id comes from the body itself, not from a separate argument.
            var request = Request<SureCheck.Models.TaskResponse>(json);
            string id = request.Id;
            this.ProcessResponse<SureCheck.Models.TaskResponse>(this.tasksController.Put(id, request));

            TaskStatus = GetTaskStatus();

            // Echoes the request as received, not the controller's result.
            return Response<SureCheck.Models.TaskResponse>(request, true);
        }

        #region HtmlGlue events

        public event EventHandler<bool> LeftToRightTextFlowEvent;
        public event EventHandler<bool> RightToLeftTextFlowEvent;
        public event EventHandler<object> RedrawOverlayEvent;

        public event EventHandler<object> ZoomInEvent;
        public event EventHandler<object> ZoomOutEvent;
        public event EventHandler<object> FullScreenEvent;
        public event EventHandler<object> RestoreDownEvent;
        public event EventHandler<object> ShutDownEvent;

        public string GetSettings()
        {
            return Response<HPSystemsTools.Settings>(settings);
        }

        public string SetLanguage(dynamic json)
        {
            string language = Request<string>(json);

            // Sets the language on the shared SystemInfo instance and then reads it back, so the
            // client sees whatever value that setter kept.
            ToolFrameworkPackage.SystemInfo.Instance.Language = language;

            return Response<string>(ToolFrameworkPackage.SystemInfo.Instance.Language);
        }

        public string GetLanguage()
        {
            return Response<string>(ToolFrameworkPackage.SystemInfo.Instance.Language);
        }

        public string GetVersionNumber()
        {
            var version = systemInfo.ApplicationVersion;

            var versionString = version.ToString();

            // The long form is used when the developer flag is set or the revision exceeds 10.
            // Revision 11 gives "Major.Minor.PatchLevel Sprint:x.y Build Date:..."; revision 10
            // without the flag gives version.ToString().
            if (systemInfo.IsDeveloperFlag || version.Revision > 10)
            {
                versionString = string.Format(
                    "{0}.{1}.{2} Sprint:{3}.{4} Build Date:{5}",
                    version.Major,
                    version.Minor,
                    version.PatchLevel,
                    version.Sprint,
                    version.DaysSinceStartOfSprint,
                    version.CompileTime.ToString());
            }

            return Response<string>(versionString);
        }

        public string GetApplicationName()
        {
            var content = ProcessResponse<string>(frameworkController.ApplicationName());

            return Response<string>(content);
        }

        public string GetApplicationPurpose()
        {
            var content = ProcessResponse<string>(frameworkController.ApplicationPurpose());

            return Response<string>(content);
        }

        /// <summary>
        /// Takes a string rather than dynamic and serializes directly, without Response, so a
        /// serialization error reaches the caller instead of becoming "{}".
        /// </summary>
        public string SetTextFlowDirection(string json)
        {
            var request = Request<SureCheckComServer.Packets.TextFlowDirectionRequest>(json);

            // Both events carry true; which event fires is what tells the host the direction.
            if (request.LeftToRight)
            {
                LeftToRightTextFlowEvent?.Invoke(this, true);
            }
            else
            {
                RightToLeftTextFlowEvent?.Invoke(this, true);
            }

            return JsonConvert.SerializeObject(request);
        }

        public string GetPlatformInfo()
        {
            // Serialized through Response by runtime type, so members of PlatformInfo beyond
            // IPlatformInfo are included.
            SureCheckComServer.Models.PlatformInfo platformInfo = new SureCheckComServer.Models.PlatformInfo(SystemInfo.Instance);

            return Response<IPlatformInfo>(platformInfo);
        }

        public string GetSystemInformation()
        {
            // Three nested levels of name/value lists are passed through unchanged from
            // SystemInfo.Instance.
            return Response<List<KeyValuePair<string, List<KeyValuePair<string, List<KeyValuePair<string, string>>>>>>>(SystemInfo.Instance.LocalizedSystemInfo);
        }

        public string FullScreen()
        {
            // The empty anonymous object only fills the event's argument slot. The method returns
            // true even when no handler is attached.
            this.FullScreenEvent?.Invoke(this, new { });

            return Response<bool>(true);
        }

        public string RestoreDown()
        {
            this.RestoreDownEvent?.Invoke(this, new { });

            return Response<bool>(true);
        }

        //Gets called by COM object to implement Zoom-In functionality.
        public string ZoomIn()
        {
            this.ZoomInEvent?.Invoke(this, new { });

            return Response<bool>(true);
        }

        //Gets called by COM object to implement Zoom-Out functionality.
        public string ZoomOut()
        {
            this.ZoomOutEvent?.Invoke(this, new { });

            return Response<bool>(true);
        }

        //Gets called by COM object to close down the Window.
        public string Shutdown()
        {
            this.ShutDownEvent?.Invoke(this, new { });
            return Response<string>("");
        }

        #endregion

        #region Helpers


        /* Command Line popout options
        PopWebPageAudioNoSoundFromComputer
        PopWebPageAudioNoSoundFromSpeakers
        PopWebPageWebcamDocuments
        PopWebPageKbdTroubleshooting
        PopWebPageWiredKbdTroubleshooting
        PopWebPageWirelessKbdTroubleshooting
        PopWebPageTroubleshootingMouseProblems
        PopWebPageWirelessKeyboardAndMouseConnectionIssues
        PopWebPagePrivacyStatement
        ContactHpSupport
        BrowseHpDiagnosticsWebsite
        */

        public string PopWebPageAudioNoSoundFromComputer()
        {
            // Each PopWebPage method passes a fixed address to Process.Start and returns at once,
            // without waiting for the launched process.
            System.Diagnostics.Process.Start("https://support.vendor.example/us-en/document/c05112033");
            return Response<string>("");
        }
        public string PopWebPageAudioNoSoundFromSpeakers()
        {
             System.Diagnostics.Process.Start("https://support.vendor.example/us-en/document/c04973149");
             return Response<string>("");
        }

        public string PopWebPageWebcamDocuments()
        {
             System.Diagnostics.Process.Start("https://support.vendor.example/us-en/document/c03430151");
             return Response<string>("");
        }

        public string PopWebPageKbdTroubleshooting()
        {
            System.Diagnostics.Process.Start("https://support.vendor.example/us-en/document/c03738933");
            return Response<string>("");
        }

        public string PopWebPageWiredKbdTroubleshooting()
        {
            System.Diagnostics.Process.Start("https://support.vendor.example/us-en/document/c03460546");
            return Response<string>("");
        }

        public string PopWebPageWirelessKbdTroubleshooting()
        {
            System.Diagnostics.Process.Start("https://support.vendor.example/us-en/document/c00006821");
            return Response<string>("");
        }

        public string PopWebPageTroubleshootingMouseProblems()
        {
            System.Diagnostics.Process.Start("https://support.vendor.example/us-en/document/c03385353");
            return Response<string>("");
        }

        public string PopWebPageWirelessKeyboardAndMouseConnectionIssues()
        {
            System.Diagnostics.Process.Start("https://support.vendor.example/us-en/document/c00006821");
            return Response<string>("");
        }

        public string PopWebPagePrivacyStatement()
        {
            System.Diagnostics.Process.Start("https://www.vendor.example/us/en/privacy/privacy.html");
            return Response<string>("");
        }

        public string ContactHpSupport()
        {
             System.Diagnostics.Process.Start("https://support.vendor.example/us-en/eas/failureid");
             return Response<string>("");
        }

        public string BrowseHpDiagnosticsWebsite()
        {
             System.Diagnostics.Process.Start("https://www.vendor.example/go/techcenter/PCDiags");
             return Response<string>("");
        }

        #endregion

        public string IsUwp()
        {
            return Response<bool>(SystemInfo.Instance.IsUWP);
        }


        public string IsTimeToUpdate()
        {
            // Compares dates only, ignoring time of day, and uses a strict greater-than. A build
            // 183 days old gives true, and one 182 days old gives false.
            bool updateRequired = (DateTime.Now.Date - SystemInfo.Instance.ApplicationVersion.CompileTime.Date).TotalDays > 182;
            return Response<bool>(updateRequired);
        }


        public string GetHistory()
        {
            var history = ProcessResponse<IEnumerable<DisplayedHistoryRecord2>>(frameworkController.GetHistory());

            return Response<IEnumerable<DisplayedHistoryRecord2>>(history);
        }

        public string GetTestLogDetail(string json)
        {
            // The id must be a quoted GUID string; a parse failure yields the default Guid, which
            // is then passed on.
            var id = Request<Guid>(json);
            var logFile = toolFramework.LogFile(id);

            return Response<string>(logFile);
        }

        public string GetTestLogData(dynamic json)
        {
            
            SureCheckComServer.Packets.TestResultRequest request = Request<SureCheckComServer.Packets.TestResultRequest>(json);
            // Guid.Parse throws a FormatException on a malformed Id, and nothing here catches it.
            var uid = Guid.Parse(request.Id);
            var data = ProcessResponse<IEnumerable<string>>(frameworkController.LogData(uid, request.StartTime, request.EndTime));

            return Response<IEnumerable<string>>(data);
        }

        public string GetTestInstanceLogData(dynamic json)
        {
            SureCheckComServer.Packets.TestResultRequest request = Request<SureCheckComServer.Packets.TestResultRequest>(json);
            var uid = Guid.Parse(request.Id);
            // Same as GetTestLogData, but the request's Instance selects one instance's log lines.
            var data = ProcessResponse<IEnumerable<string>>(frameworkController.LogData(uid, request.Instance, request.StartTime, request.EndTime));

            return Response<IEnumerable<string>>(data);
        }

        public string PostTestException(dynamic json)
        {
            // Newtonsoft rebuilds an Exception from its serialized fields; only Message is
            // forwarded, tagged with the source "User Interface".
            var exception = Request<Exception>(json);

            if (toolFramework != null)
                toolFramework.FireExceptionRaised("User Interface", exception.Message);
            
            return Response<Exception>(exception);
        }

        public string PostTrace(dynamic json)
        {
            var data = Request<ITraceData>(json);
            // Forwards the decoded trace to the framework and echoes it back unchanged.
            toolFramework.FireTraceEvent(data);
            return Response<ITraceData>(data);
        }

        public string AbortTest()
        {
            toolFramework.Abort();
            return Response<string>("");
        }

        public string CancelTest()
        {
            // Cancel and Execute both receive null, so the framework's own current selection, not
            // the client, decides what they act on.
            toolFramework.Cancel(null);
            return Response<string>("");
        }

        public string ExecuteTest()
        {
            toolFramework.Execute(null);
            return Response<string>("");
        }

        public string FireTestEvent(dynamic json)
        {
            SureCheckComServer.Packets.FireTestEventRequest request = Request<SureCheckComServer.Packets.FireTestEventRequest>(json);

            // Only the id is parsed here; Data is passed through as the client sent it.
            toolFramework.FireTestEvent(Guid.Parse(request.Id), request.Data);
            return Response<string>("");
        }

        public string GetTestJavascript(dynamic id)
        {
            var guid = Request<Guid>(id);
            // javascript and html return test-specific content keyed by the test's Guid.
            string javascript = this.ProcessResponse<string>(frameworkController.javascript(guid));

            return this.Response<string>(javascript);
        }

        public string GetTestHtml(dynamic id)
        {
            var guid = Request<Guid>(id);
            string content = this.ProcessResponse<string>(frameworkController.html(guid));

            return this.Response<string>(content);
        }

        public string GetTestExecutionStatus()
        {
            var status = ProcessResponse<ToolFrameworkPackage.Status>(frameworkController.GetStatus());

            return Response<ToolFrameworkPackage.Status>(status);
        }

        public string GetToolAbout()
        {
            // Calls the framework directly, with no action result to unwrap.
            return Response<IEnumerable<ToolPacket>>(toolFramework.ToolsAbout());
        }

        public string LoadTests()
        {
            var response = ProcessResponse<IEnumerable<ToolStatus>>(frameworkController.Load());

            return Response<IEnumerable<ToolStatus>>(response);
        }

        /// <summary>
        /// A failure while loading groups is answered with Response's not-ok form, "{}", instead
        /// of the groups.
        /// </summary>
        public string LoadTestGroups()
        {
            IEnumerable<Interfaces.ITestGroupComponent> response = null;
            bool ok = true;

            // An exception from GroupLoad, or from the cast inside ProcessResponse, is caught
            // here, and response stays null.
            try
            {
                response = ProcessResponse<IEnumerable<Interfaces.ITestGroupComponent>>(frameworkController.GroupLoad());
            }
            catch (Exception)
            {
                ok = false;
            }

            return Response<IEnumerable<ITestGroupComponent>>(response, ok);
        }

        public string SetTestInstance(dynamic json)
        {
            SureCheckComServer.Packets.SetInstanceRequest request = Request<SureCheckComServer.Packets.SetInstanceRequest>(json);
            var uid = Guid.Parse(request.Id);

            // The controller's answer is discarded, so the client always gets the same reply.
            this.ProcessResponse<string>(frameworkController.Instance(uid, request.Instance));

            return Response<string>("");
        }

        public string StageTest(dynamic id)
        {
            var guid = Request<Guid>(id);
            // ProcessResponse yields false when the result is missing, so false also covers a
            // result that carried no value.
            bool response = ProcessResponse<bool>(this.frameworkController.Stage(guid));

            return Response<bool>(response);
        }

        public string UnstageTest(dynamic id)
        {
            var guid = Request<Guid>(id);
            bool response = ProcessResponse<bool>(this.frameworkController.UnStage(guid));

            return Response<bool>(response);
        }

        //Gets called by COM object to Redraw Test Overlay Window.
        public string RedrawOverlay()
        {
            // Checks for handlers explicitly instead of using ?.Invoke as the other event methods
            // do; the behavior is the same.
            if (RedrawOverlayEvent != null)
                RedrawOverlayEvent(this, new { });

            return Response<string>("");
        }

        private string GetDiagVersion()
        {
            var version = systemInfo.ApplicationVersion;
            // Formats only the first three parts, e.g. Major 3, Minor 2, PatchLevel 1 gives
            // "3.2.1".
            return string.Format(
                    "{0}.{1}.{2}",
                    version.Major,
                    version.Minor,
                    version.PatchLevel);
        }

        public string SubmitWarrantyCode(dynamic json)
        {
            // Submit, get and QR-code requests share one packet shape, each passing FailureId and
            // TestId.
            SureCheckComServer.Packets.WarrantyCodeRequest request = Request<SureCheckComServer.Packets.WarrantyCodeRequest>(json);
            var response = frameworkController.SubmitWarrantyCode(request.FailureId, request.TestId);
            var code = this.ProcessResponse<string>(response);

            return this.Response<string>(code);
        }

        public string GetWarrantyCode(dynamic json)
        {
            SureCheckComServer.Packets.WarrantyCodeRequest request = Request<SureCheckComServer.Packets.WarrantyCodeRequest>(json);
            var response = frameworkController.GetWarrantyCode(request.FailureId, request.TestId);
            var code = this.ProcessResponse<string>(response);

            return this.Response<string>(code);
        }

        public string GetQRCode(dynamic json)
        {
            SureCheckComServer.Packets.WarrantyCodeRequest request = Request<SureCheckComServer.Packets.WarrantyCodeRequest>(json);
            var response = frameworkController.GetQRCode(request.FailureId, request.TestId);
            var code = this.ProcessResponse<string>(response);

            return this.Response<string>(code);
        }

        public string GetPassID(dynamic json)
        {
            var testId = Request<Guid>(json);
            var response = frameworkController.GetPassId(testId);
            var id = this.ProcessResponse<string>(response);

            // ok is already true by default, so passing it changes nothing.
            return this.Response<string>(id, true);
        }

        public string ExportLogs()
        {
            // The export runs through the UI controller, and the reply is true whatever the export
            // did.
            uiController.ExportLogs();

            return Response<bool>(true);
        }

        public string PrivacyDisclaimerEvent(dynamic json)
        {
            var disclaimer = Request<PrivacyDisclaimer>(json);

            // Forwards level, source, acceptance and comments from the disclaimer as one event.
            this.frameworkController.SendEvent(disclaimer.Level, disclaimer.Source, disclaimer.Accepted, disclaimer.Comments);

            return this.Response<string>("");
        }
    }
}
