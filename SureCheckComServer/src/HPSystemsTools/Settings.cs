namespace HPSystemsTools
{
    /// <summary>
    /// The host reads it from settings.json.
    /// </summary>
    public class Settings
    {
        public string ToolsPath { get; set; }
    }
}
