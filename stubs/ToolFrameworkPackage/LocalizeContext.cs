// Stand-in for the test framework package (no registry serves it): the strings of the current language.
using Newtonsoft.Json.Linq;
using System.IO;

namespace ToolFrameworkPackage
{
    public interface ILocalizeContext
    {
        string GetLocale();
        string Localize(string key);
    }

    public class LocalizeContext : ILocalizeContext
    {
        private readonly string folder;

        public LocalizeContext(string folder)
        {
            this.folder = folder;
        }

        public string GetLocale()
        {
            var path = Path.Combine(folder, SystemInfo.Instance.Language + ".json");

            return File.ReadAllText(File.Exists(path) ? path : Path.Combine(folder, "en-US.json"));
        }

        public string Localize(string key)
        {
            return (string)JObject.Parse(GetLocale())[key] ?? key;
        }
    }
}
