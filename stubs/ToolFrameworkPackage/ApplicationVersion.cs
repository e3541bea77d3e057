// Stand-in for the test framework package (no registry serves it): the version of this build.
using System;
using System.IO;

namespace ToolFrameworkPackage
{
    public class ApplicationVersion
    {
        public ApplicationVersion()
        {
            var assembly = typeof(ApplicationVersion).Assembly;
            var version = assembly.GetName().Version;

            Major = version.Major;
            Minor = version.Minor;
            PatchLevel = version.Build;
            Revision = version.Revision;
            CompileTime = File.GetLastWriteTime(assembly.Location);

            // Sprints are 14 days long and counted from 1 January of the build's year.
            Sprint = (CompileTime.DayOfYear - 1) / 14 + 1;
            DaysSinceStartOfSprint = (CompileTime.DayOfYear - 1) % 14;
        }

        public int Major { get; }
        public int Minor { get; }
        public int PatchLevel { get; }
        public int Revision { get; }
        public int Sprint { get; }
        public int DaysSinceStartOfSprint { get; }
        public DateTime CompileTime { get; }

        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}.{3}", Major, Minor, PatchLevel, Revision);
        }
    }
}
