// Stand-in for the test framework package (no registry serves it): a plain test engine whose tools are processes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace ToolFrameworkPackage
{
    public enum Status
    {
        Idle,
        Running,
        Completed,
        Cancelled,
        Aborted,
    }

    public class ITraceData
    {
        public string Source { get; set; }
        public string Message { get; set; }
    }

    public class ToolPacket
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }
        public string Path { get; set; }
        public string Arguments { get; set; }
        public string Html { get; set; }
        public string Javascript { get; set; }
    }

    public class ToolStatus
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool Staged { get; set; }
        public int Instances { get; set; }
    }

    public class DisplayedHistoryRecord2
    {
        public Guid Id { get; set; }
        public Guid TestId { get; set; }
        public string Name { get; set; }
        public int Instance { get; set; }
        public bool Passed { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string FailureId { get; set; }
    }

    public interface IToolFramework
    {
        Status Status { get; }
        IEnumerable<DisplayedHistoryRecord2> History { get; }
        IEnumerable<ToolStatus> Load(string path);
        IEnumerable<ToolPacket> ToolsAbout();
        bool Stage(Guid id);
        bool UnStage(Guid id);
        void Instance(Guid id, int count);
        void Execute(object state);
        void Cancel(object state);
        void Abort();
        void FireTestEvent(Guid id, string data);
        string LogFile(Guid runId);
        IEnumerable<string> LogData(Guid testId, DateTime start, DateTime end);
        IEnumerable<string> LogData(Guid testId, int instance, DateTime start, DateTime end);
        string Html(Guid id);
        string Javascript(Guid id);
        void FireExceptionRaised(string source, string message);
        void FireTraceEvent(ITraceData data);
    }

    public class ToolFramework : IToolFramework
    {
        private List<ToolPacket> tools = new List<ToolPacket>();
        private List<ToolStatus> statuses = new List<ToolStatus>();
        private ConcurrentQueue<DisplayedHistoryRecord2> history = new ConcurrentQueue<DisplayedHistoryRecord2>();
        private string folder;
        private Process running;
        private DisplayedHistoryRecord2 runningRecord;

        public Status Status { get; private set; }

        public IEnumerable<DisplayedHistoryRecord2> History
        {
            get { return history; }
        }

        /// <summary>
        /// Reads the tool list; a tool's Path is relative to the list's file. Tools that were loaded
        /// before keep their selection.
        /// </summary>
        public IEnumerable<ToolStatus> Load(string path)
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            folder = Path.GetDirectoryName(file);
            tools = JsonConvert.DeserializeObject<List<ToolPacket>>(File.ReadAllText(file));
            statuses = tools.Select(t => statuses.FirstOrDefault(s => s.Id == t.Id) ?? new ToolStatus { Id = t.Id, Name = t.Name, Instances = 1 }).ToList();
            return statuses;
        }

        public IEnumerable<ToolPacket> ToolsAbout()
        {
            return tools;
        }

        public bool Stage(Guid id)
        {
            return SetStaged(id, true);
        }

        public bool UnStage(Guid id)
        {
            return SetStaged(id, false);
        }

        private bool SetStaged(Guid id, bool staged)
        {
            var status = statuses.FirstOrDefault(s => s.Id == id);

            if (status != null)
                status.Staged = staged;

            return status != null;
        }

        public void Instance(Guid id, int count)
        {
            foreach (var status in statuses.Where(s => s.Id == id))
                status.Instances = count;
        }

        public void Execute(object state)
        {
            Status = Status.Running;
            ThreadPool.QueueUserWorkItem(Run, statuses.Where(s => s.Staged).ToList());
        }

        private void Run(object staged)
        {
            foreach (var status in (List<ToolStatus>)staged)
            {
                for (int instance = 1; instance <= status.Instances && Status == Status.Running; instance++)
                    history.Enqueue(Run(tools.First(t => t.Id == status.Id), instance));
            }

            if (Status == Status.Running)
                Status = Status.Completed;
        }

        /// <summary>
        /// One run of a tool: every line it writes goes to the run's log, with its time. Exit code 0
        /// passes; a failure is identified by its exit code and the run.
        /// </summary>
        private DisplayedHistoryRecord2 Run(ToolPacket tool, int instance)
        {
            var record = new DisplayedHistoryRecord2 { Id = Guid.NewGuid(), TestId = tool.Id, Name = tool.Name, Instance = instance, StartTime = DateTime.Now };
            var log = RunLog(record.Id);
            var info = new ProcessStartInfo(Path.Combine(folder, tool.Path), tool.Arguments) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            DataReceivedEventHandler write = (sender, e) => { if (e.Data != null) Append(log, e.Data); };

            Append(log, info.FileName + " " + info.Arguments);

            using (var process = new Process { StartInfo = info })
            {
                process.OutputDataReceived += write;
                process.ErrorDataReceived += write;
                process.Start();
                runningRecord = record;
                running = process;
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();
                running = null;
                record.EndTime = DateTime.Now;
                record.Passed = process.ExitCode == 0;
                record.FailureId = record.Passed ? null : string.Format("{0:X4}{1}", process.ExitCode & 0xFFFF, record.Id.ToString("N").Substring(0, 8).ToUpperInvariant());
            }

            return record;
        }

        public void Cancel(object state)
        {
            if (Status == Status.Running)
                Status = Status.Cancelled;
        }

        public void Abort()
        {
            var process = running;

            if (Status == Status.Running)
                Status = Status.Aborted;

            if (process != null && !process.HasExited)
                process.Kill();
        }

        public void FireTestEvent(Guid id, string data)
        {
            var process = running;
            var record = runningRecord;

            if (process != null && record.TestId == id)
            {
                process.StandardInput.WriteLine(data);
                Append(RunLog(record.Id), data);
            }
        }

        public string LogFile(Guid runId)
        {
            return File.ReadAllText(RunLog(runId));
        }

        public IEnumerable<string> LogData(Guid testId, DateTime start, DateTime end)
        {
            return LogData(history.Where(r => r.TestId == testId), start, end);
        }

        public IEnumerable<string> LogData(Guid testId, int instance, DateTime start, DateTime end)
        {
            return LogData(history.Where(r => r.TestId == testId && r.Instance == instance), start, end);
        }

        private IEnumerable<string> LogData(IEnumerable<DisplayedHistoryRecord2> runs, DateTime start, DateTime end)
        {
            return runs.SelectMany(r => File.ReadAllLines(RunLog(r.Id))).Where(line =>
            {
                var time = DateTime.Parse(line.Substring(0, line.IndexOf(' ')));
                return time >= start && time <= end;
            }).ToList();
        }

        public string Html(Guid id)
        {
            return tools.FirstOrDefault(t => t.Id == id)?.Html;
        }

        public string Javascript(Guid id)
        {
            return tools.FirstOrDefault(t => t.Id == id)?.Javascript;
        }

        public void FireExceptionRaised(string source, string message)
        {
            Append(Path.Combine(SystemInfo.Instance.LogPath, "framework.log"), source + ": " + message);
        }

        public void FireTraceEvent(ITraceData data)
        {
            FireExceptionRaised(data.Source, data.Message);
        }

        private static string RunLog(Guid runId)
        {
            return Path.Combine(SystemInfo.Instance.LogPath, runId + ".log");
        }

        /// <summary>
        /// Appends one line, led by its time, to a log file.
        /// </summary>
        private static void Append(string file, string text)
        {
            lock (typeof(ToolFramework))
                File.AppendAllText(file, DateTime.Now.ToString("o") + " " + text + Environment.NewLine);
        }
    }
}
