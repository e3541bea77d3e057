using HPSystemsTools;
using Interfaces;
using Newtonsoft.Json;
using SureCheckComServer;
using System;
using System.IO;
using ToolFrameworkPackage;

namespace Example
{
    /// <summary>
    /// Stand-in for the application window that hosts the page: its save dialog answers with the
    /// suggested name in the current folder, and each call of the director is written as one line.
    /// </summary>
    public class Host : IMainWindow, IUserInterface, ISureCheckDirector
    {
        private TextWriter output;

        public Host(TextWriter output)
        {
            this.output = output;
        }

        public void Write(string line)
        {
            output.WriteLine(line);
        }

        public string SaveFileDialog(string fileName)
        {
            return Path.Combine(Directory.GetCurrentDirectory(), fileName);
        }

        public void SendFeedback(bool helpful, string message, string subContext)
        {
            Write(string.Format("director SendFeedback {0} {1} {2}", helpful, message, subContext));
        }

        public void SendEvent(string level, string source, bool accepted, string comments)
        {
            Write(string.Format("director SendEvent {0} {1} {2} {3}", level, source, accepted, comments));
        }

        public void SubmitWarrantyCode(string code)
        {
            Write("director SubmitWarrantyCode " + code);
        }
    }

    public static class Program
    {
        /// <summary>
        /// Builds the Api as the application does, and writes each of its events as one line.
        /// </summary>
        public static Api CreateApi(Host host)
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var settings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(Path.Combine(folder, "settings.json")));
            var api = new Api(host, host, SystemInfo.Instance, host, settings, new ToolFramework(), new LocalizeContext(Path.Combine(folder, "Locales")));

            api.COMPropertyUpdate += (s, e) => host.Write(string.Format("event COMPropertyUpdate {0} {1} {2}", e.Id, e.PropertyName, e.Value));
            api.LeftToRightTextFlowEvent += (s, e) => host.Write("event LeftToRightTextFlow");
            api.RightToLeftTextFlowEvent += (s, e) => host.Write("event RightToLeftTextFlow");
            api.RedrawOverlayEvent += (s, e) => host.Write("event RedrawOverlay");
            api.ZoomInEvent += (s, e) => host.Write("event ZoomIn");
            api.ZoomOutEvent += (s, e) => host.Write("event ZoomOut");
            api.FullScreenEvent += (s, e) => host.Write("event FullScreen");
            api.RestoreDownEvent += (s, e) => host.Write("event RestoreDown");
            api.ShutDownEvent += (s, e) => host.Write("event ShutDown");

            return api;
        }

        /// <summary>
        /// Reads lines "Method" or "Method json" and calls that Api method as the page's script does.
        /// </summary>
        public static void Main()
        {
            var api = CreateApi(new Host(Console.Out));
            string line;

            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Split(new[] { ' ' }, 2);

                try
                {
                    var method = typeof(Api).GetMethod(parts[0]) ?? throw new MissingMethodException("Api", parts[0]);
                    var arguments = method.GetParameters().Length == 0 ? null : new object[] { parts.Length > 1 ? parts[1] : null };

                    Console.WriteLine(method.Invoke(api, arguments));
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + (e.InnerException ?? e).Message);
                }
            }
        }
    }
}
