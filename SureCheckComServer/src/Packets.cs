/*
 * Request bodies with plain settable properties and no checks, so any field a caller leaves out
 * keeps its default: null, zero, false or DateTime.MinValue.
 */
using System;

namespace SureCheckComServer.Packets
{
    public class SystemInformation
    {
    }

    public class TextFlowDirectionRequest
    {
        /// <summary>
        /// False means the text runs right to left.
        /// </summary>
        public bool LeftToRight { get; set; }
    }

    public class TestResultRequest
    {
        public string Id { get; set; }
        public int Instance { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }

    public class FireTestEventRequest
    {
        public string Id { get; set; }
        public string Data { get; set; }
    }

    public class SetInstanceRequest
    {
        public string Id { get; set; }
        public int Instance { get; set; }
    }

    /// <summary>
    /// Holds the two values that the warranty-code actions take: the failure id and the test's
    /// Guid.
    /// </summary>
    public class WarrantyCodeRequest
    {
        public string FailureId { get; set; }
        public Guid TestId { get; set; }
    }

    /// <summary>
    /// Fields match the helpful, message and subContext arguments of SendFeedback.
    /// </summary>
    public class CustomerFeedbackRequest
    {
        public bool Helpful { get; set; }
        public string Message { get; set; }
        public string SubContext { get; set; }
    }

    /// <summary>
    /// Fields match the level, source, accepted and comments arguments of SendEvent.
    /// </summary>
    public class PrivacyDisclaimer
    {
        public string Level { get; set; }
        public string Source { get; set; }
        public bool Accepted { get; set; }
        public string Comments { get; set; }
    }
}
