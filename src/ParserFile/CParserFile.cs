using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ParserFile
{
    /// <summary>
    /// A text config file of "[ChunkName]" headers, each followed by "Key value" lines (the value is
    /// the rest of the line; "Key = value" reads the same). Blank lines and lines starting with "//"
    /// or ";" are skipped. A missing file reads as a file with no chunks.
    /// </summary>
    public class CParserFile
    {
        private readonly Dictionary<string, CParserFileChunk> _chunks = new Dictionary<string, CParserFileChunk>();

        public CParserFile(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }

            CParserFileChunk current = null;
            foreach (string rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("//") || line.StartsWith(";"))
                {
                    continue;
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!_chunks.TryGetValue(name, out current))
                    {
                        current = new CParserFileChunk();
                        _chunks.Add(name, current);
                    }
                }
                else
                {
                    current?.AddLine(line);
                }
            }
        }

        /// <summary>
        /// Null when the file has no chunk of that name.
        /// </summary>
        public CParserFileChunk GetChunk(string name)
        {
            _chunks.TryGetValue(name, out CParserFileChunk chunk);
            return chunk;
        }
    }

    /// <summary>
    /// The lines of one chunk. Each getter returns false and leaves the value untouched when the key
    /// is missing or its value does not parse; numbers use the invariant culture. The first line
    /// with a key wins.
    /// </summary>
    public class CParserFileChunk
    {
        private readonly List<string> _lines = new List<string>();
        private readonly List<KeyValuePair<string, string>> _entries = new List<KeyValuePair<string, string>>();

        internal void AddLine(string line)
        {
            int split = 0;
            while (split < line.Length && !char.IsWhiteSpace(line[split]) && line[split] != '=')
            {
                split++;
            }

            string value = line.Substring(split).Trim();
            if (value.StartsWith("="))
            {
                value = value.Substring(1).Trim();
            }

            _lines.Add(line);
            _entries.Add(new KeyValuePair<string, string>(line.Substring(0, split), value));
        }

        public bool GetString(string key, ref string value)
        {
            foreach (KeyValuePair<string, string> entry in _entries)
            {
                if (entry.Key == key)
                {
                    value = entry.Value;
                    return true;
                }
            }
            return false;
        }

        public bool GetValue(string key, ref int value)
        {
            string text = null;
            if (GetString(key, ref text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed))
            {
                value = parsed;
                return true;
            }
            return false;
        }

        public bool GetUnsigned(string key, ref uint value)
        {
            string text = null;
            if (GetString(key, ref text) && uint.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint parsed))
            {
                value = parsed;
                return true;
            }
            return false;
        }

        public bool GetFloat(string key, ref float value)
        {
            string text = null;
            if (GetString(key, ref text) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float parsed))
            {
                value = parsed;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts true/false in any case, and 1/0.
        /// </summary>
        public bool GetBool(string key, ref bool value)
        {
            string text = null;
            if (!GetString(key, ref text))
            {
                return false;
            }

            if (bool.TryParse(text, out bool parsed) || text == "1" || text == "0")
            {
                value = parsed || text == "1";
                return true;
            }
            return false;
        }

        public int GetEntryCount()
        {
            return _entries.Count;
        }

        public List<string> GetLinesAsStrings()
        {
            return new List<string>(_lines);
        }

        public List<KeyValuePair<string, string>> GetLinesAsKeyValuePairs()
        {
            return new List<KeyValuePair<string, string>>(_entries);
        }
    }
}
