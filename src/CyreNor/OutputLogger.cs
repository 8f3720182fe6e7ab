/*
 * Fixes the path and creates its folder, nested ones in fileName included, once in the
 * constructor, so each LogLines call only appends, creating the file on its first write.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CyreNor
{
    /// <summary>
    /// Appends lines to a text log file under Application.persistentDataPath.
    /// </summary>
    public class OutputLogger
    {
        private readonly string _path;

        public OutputLogger(string fileName)
        {
            _path = Path.Combine(Application.persistentDataPath, fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
        }

        public void LogLines(List<string> lines)
        {
            File.AppendAllLines(_path, lines);
        }
    }
}
