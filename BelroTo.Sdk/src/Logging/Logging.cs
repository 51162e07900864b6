/*
 * Builds paths under the fixed mod folder or the game's user directory, and opens log files in a
 * Logs subfolder of the user directory, creating that folder first if needed.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

namespace BelroTo.Sdk.Logging
{
    public static class Logging
    {
        public static readonly string ModFolder = "Mods\\BelroTo\\";
        public static readonly string DataFolder = $"{ModFolder}Data\\";
        public static readonly string MapFolder = $"{ModFolder}Maps\\";

        public static string GetDataPath(string path) { return Path.Combine(DataFolder, path); }
        public static string GetUserDataPath(string path) { return Path.Combine(Internals.Game.UserDirectoryPath, path); }

        /// <summary>
        /// Opens a file to be used for logging. Automatically appends an index to any existing file until it finds an accessible file. 
        /// </summary>
        public static FileStream OpenLogFile(string name)
        {
            var filePath = GetUserDataPath("Logs");
            if (!Directory.Exists(filePath)) { Directory.CreateDirectory(filePath); }

            // Tries at most 16 names: index 0 uses the name unchanged, later indexes insert
            // "-index" before the extension, e.g. "run.txt", then "run-1.txt" up to "run-15.txt".
            for (int index = 0; index < 16; index++)
            {
                string modifiedName;

                if (index == 0) { modifiedName = Path.GetFileNameWithoutExtension(name) + Path.GetExtension(name); }
                else { modifiedName = Path.GetFileNameWithoutExtension(name) + "-" + index + Path.GetExtension(name); }

                // Any exception while opening a candidate is swallowed so the next index is tried.
                try
                {
                    return new FileStream(Path.Combine(filePath, modifiedName), FileMode.OpenOrCreate, FileAccess.ReadWrite);
                }
                catch
                {

                }
            }

            // Reached only after all 16 candidates failed to open.
            throw new Exception("Failed to create log file " + name);
        }
    }
}
