using System;
using System.Collections.Generic;

namespace Interfaces
{
    public interface IMainWindow
    {
    }

    public interface IUserInterface
    {
        /// <summary>
        /// The path the user picks to save a file suggested under fileName, or null when the user cancels.
        /// </summary>
        string SaveFileDialog(string fileName);
    }

    /// <summary>
    /// The host application's link to the vendor's online services.
    /// </summary>
    public interface ISureCheckDirector
    {
        void SendFeedback(bool helpful, string message, string subContext);
        void SendEvent(string level, string source, bool accepted, string comments);
        void SubmitWarrantyCode(string code);
    }

    public interface IPlatformInfo
    {
        string MachineName { get; }
        string OperatingSystem { get; }
    }

    public interface ITestGroupComponent
    {
        string Name { get; }
        IEnumerable<Guid> Tests { get; }
    }

    /// <summary>
    /// A class, not an interface, so that the Api can deserialize it.
    /// </summary>
    public class ITestApi
    {
        public string V3 { get; set; }
        public string[] V4 { get; set; }
    }
}
