using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace Legion.Haller
{
    /// <summary>
    /// The program's strings, read from the strings file that ships inside the assembly.
    /// A key the file lacks is returned as it is.
    /// </summary>
    public class Internationalization
    {
        public static Internationalization Instance { get; } = new Internationalization();

        private Dictionary<string, string> _strings;

        /// <summary>One of en, ja, ko, zh-Hans, zh-Hant, from the UI culture.</summary>
        public static string CurrentCultureName
        {
            get
            {
                var name = CultureInfo.CurrentUICulture.Name;
                if (name.StartsWith("ja")) return "ja";
                if (name.StartsWith("ko")) return "ko";
                if (name.StartsWith("zh"))
                {
                    return name.Contains("Hant") || name.EndsWith("TW") || name.EndsWith("HK") || name.EndsWith("MO") ? "zh-Hant" : "zh-Hans";
                }
                return "en";
            }
        }

        public void Initialize()
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("i18n.strings.json"))
            using (var reader = new StreamReader(stream))
            {
                _strings = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
            }
        }

        public static string FindString(string key)
        {
            if (Instance._strings == null)
            {
                Instance.Initialize();
            }
            return Instance._strings.TryGetValue(key, out var text) ? text : key;
        }
    }

    public static class InternationalizationExtension
    {
        public static string FindString(this string key) => Internationalization.FindString(key);
    }
}
