// Stand-in for the test framework package (no registry serves it): a plain test engine whose tools are processes.
using System;
using System.Collections.Generic;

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
        public Status Status
        {
            get { throw new NotImplementedException(); }
        }

        public IEnumerable<DisplayedHistoryRecord2> History
        {
            get { throw new NotImplementedException(); }
        }

        public IEnumerable<ToolStatus> Load(string path)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<ToolPacket> ToolsAbout()
        {
            throw new NotImplementedException();
        }

        public bool Stage(Guid id)
        {
            throw new NotImplementedException();
        }

        public bool UnStage(Guid id)
        {
            throw new NotImplementedException();
        }

        public void Instance(Guid id, int count)
        {
            throw new NotImplementedException();
        }

        public void Execute(object state)
        {
            throw new NotImplementedException();
        }

        public void Cancel(object state)
        {
            throw new NotImplementedException();
        }

        public void Abort()
        {
            throw new NotImplementedException();
        }

        public void FireTestEvent(Guid id, string data)
        {
            throw new NotImplementedException();
        }

        public string LogFile(Guid runId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<string> LogData(Guid testId, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<string> LogData(Guid testId, int instance, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public string Html(Guid id)
        {
            throw new NotImplementedException();
        }

        public string Javascript(Guid id)
        {
            throw new NotImplementedException();
        }

        public void FireExceptionRaised(string source, string message)
        {
            throw new NotImplementedException();
        }

        public void FireTraceEvent(ITraceData data)
        {
            throw new NotImplementedException();
        }
    }
}
