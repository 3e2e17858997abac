using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace RootsAndRemedies.Foods
{
    /// <summary>
    /// Translations of Roots &amp; Remedies' own words, independent of the game's
    /// language files.
    ///
    /// The table for the selected language is built from the one shipped inside the mod,
    /// then from files beside the DLL, in BepInEx/plugins/Translations and in
    /// BepInEx/config/RootsAndRemedies/Translations/&lt;language&gt;/RootsAndRemedies.json;
    /// later sources win. Missing words fall back to the English wording in the code.
    /// </summary>
    internal static class Tr
    {
        private static Dictionary<string, string> table;
        private static string loadedFor;

        internal static string Language
        {
            get
            {
                // A missing Localization instance, or a failing lookup, counts as English.
                try { return Localization.instance?.GetSelectedLanguage() ?? "English"; }
                catch (Exception) { return "English"; }
            }
        }

        /// <summary>The translation for an English sentence, or the sentence itself.</summary>
        internal static string T(string english)
        {
            if (string.IsNullOrEmpty(english)) return english;
            var t = Table();
            // An empty translation falls back to the English text.
            return t != null && t.TryGetValue(english, out var translation) && !string.IsNullOrEmpty(translation)
                ? translation : english;
        }

        /// <summary>Marks an English name for translation; returns it unchanged.</summary>
        internal static string N(string english) => english;

        /// <summary>A sentence with {0}, {1}... where each value belongs.</summary>
        internal static string F(string english, params object[] args)
        {
            // A translation whose placeholders do not fit the arguments falls back to the English
            // sentence, then to the raw text.
            try { return string.Format(T(english), args); }
            catch (FormatException)
            {
                // A broken file must never cost the message itself.
                try { return string.Format(english, args); }
                catch (FormatException) { return english; }
            }
        }

        private static Dictionary<string, string> Table()
        {
            string lang = Language;
            // The table is cached per language, and a change of language reloads it. English
            // caches null.
            if (lang == loadedFor) return table;
            loadedFor = lang;
            // The table is cleared before loading, so an exception below leaves no stale table
            // from another language.
            table = null;
            if (lang == "English") return null;
            var found = new Dictionary<string, string>(StringComparer.Ordinal);

            // 1. The table built into the mod.
            try
            {
                // A language with no built-in resource gets a null stream and is skipped.
                using (var s = Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream("RNR.Translations." + lang + ".json"))
                    if (s != null)
                        using (var r = new StreamReader(s, Encoding.UTF8))
                            Merge(found, r.ReadToEnd());
            }
            catch (Exception e) { Plugin.Instance?.LogInfo("Translations: the built-in " + lang + " table could not be read: " + e.Message); }

            // 2. Files on disk, merged over the built-in table: beside the DLL first,
            //    then the plugins folder, then the config folder; later ones win.
            var read = new HashSet<string>();
            // One try covers every file. A file that throws stops the files after it; entries
            // merged before it are kept.
            try
            {
                string dll = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
                var paths = new[]
                {
                    Path.Combine(dll, "Translations", "RootsAndRemedies." + lang + ".json"),
                    Path.Combine(BepInEx.Paths.PluginPath, "Translations", "RootsAndRemedies." + lang + ".json"),
                    Path.Combine(BepInEx.Paths.ConfigPath, "RootsAndRemedies", "Translations", lang, "RootsAndRemedies.json"),
                };
                foreach (var p in paths)
                {
                    // The full path is compared, so a folder reached by two of the paths is read
                    // once.
                    if (!File.Exists(p) || read.Contains(Path.GetFullPath(p))) continue;
                    read.Add(Path.GetFullPath(p));
                    Merge(found, File.ReadAllText(p, Encoding.UTF8));
                }
            }
            catch (Exception e) { Plugin.Instance?.LogInfo("Translations: the " + lang + " file could not be read: " + e.Message); }
            // An empty result is stored as null, so T returns the English wording.
            table = found.Count > 0 ? found : null;
            return table;
        }

        /// <summary>
        /// A flat object of string to string. Deliberately narrow: nothing nests, nothing
        /// is numeric, and a malformed file throws rather than being half believed.
        /// </summary>
        private static void Merge(Dictionary<string, string> into, string json)
        {
            // The entries are taken into the table only once the whole file has read.
            var entries = new List<KeyValuePair<string, string>>();
            int i = 0;
            Skip(json, ref i);
            if (i >= json.Length || json[i] != '{') throw new FormatException("not a JSON object");
            i++;
            string key = null;
            while (true)
            {
                Skip(json, ref i);
                // This accepts "{}" and a trailing comma before the closing brace.
                if (i < json.Length && json[i] == '}') break;
                key = ReadString(json, ref i);
                Skip(json, ref i);
                if (i >= json.Length || json[i] != ':') throw new FormatException("':' expected after \"" + key + "\"");
                i++;
                Skip(json, ref i);
                // A repeated key overwrites, so the later value wins, within a file and across
                // files.
                entries.Add(new KeyValuePair<string, string>(key, ReadString(json, ref i)));
                Skip(json, ref i);
                if (i >= json.Length || json[i] != ',') break;
                i++;
            }
            // Text after the closing brace is not examined.
            if (i >= json.Length || json[i] != '}') throw new FormatException("',' or '}' expected after \"" + key + "\"");
            foreach (var entry in entries) into[entry.Key] = entry.Value;
        }

        private static void Skip(string s, ref int i)
        {
            while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == '\uFEFF')) i++;
        }

        private static string ReadString(string s, ref int i)
        {
            if (i >= s.Length || s[i] != '"') throw new FormatException("a string expected at " + i);
            i++;
            var o = new StringBuilder();
            while (i < s.Length)
            {
                char c = s[i++];
                if (c == '"') return o.ToString();
                if (c != '\\') { o.Append(c); continue; }
                if (i >= s.Length) break;
                switch (c = s[i++])
                {
                    case '"': o.Append('"'); break;
                    case '\\': o.Append('\\'); break;
                    case '/': o.Append('/'); break;
                    case 'n': o.Append('\n'); break;
                    case 'r': o.Append('\r'); break;
                    case 't': o.Append('\t'); break;
                    case 'b': o.Append('\b'); break;
                    case 'f': o.Append('\f'); break;
                    // Exactly four hex digits are read. Characters outside the basic plane arrive
                    // as two escaped halves.
                    case 'u': o.Append((char)Convert.ToInt32(s.Substring(i, 4), 16)); i += 4; break;
                    // An unknown escape keeps the escaped character.
                    default: o.Append(c); break;
                }
            }
            throw new FormatException("an unfinished string");
        }
    }
}
