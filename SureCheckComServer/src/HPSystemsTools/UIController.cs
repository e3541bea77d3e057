using Interfaces;
using System.IO;
using System.IO.Compression;
using ToolFrameworkPackage;

namespace HPSystemsTools
{
    public class UIController
    {
        private IUserInterface userInterface;

        public UIController(IMainWindow mainWindow, IUserInterface userInterface)
        {
            this.userInterface = userInterface;
        }

        /// <summary>
        /// Zips the log folder where the user chooses. Nothing happens when the user cancels.
        /// </summary>
        public void ExportLogs()
        {
            var path = userInterface.SaveFileDialog("Logs.zip");

            if (path == null)
            {
                return;
            }

            File.Delete(path);
            ZipFile.CreateFromDirectory(SystemInfo.Instance.LogPath, path);
        }
    }
}
