/*
 * Loads a cached value from a JSON or BSON file in the data path's cache folder, or builds it with
 * a supplied factory and saves it when no usable file exists. Both methods fill a ref argument and
 * return at once if it already holds a non-null value, so repeated calls with the same field only
 * touch disk once. The cache folder is created on demand before the file path is formed.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public static class CacheHelper
    {
        public static void LoadJsonData<T>(string file, Func<T> createFunc, ref T returnValue)
        {
            if (returnValue != null) return;

            if (!Directory.Exists(BelroTo.GetDataPath("cache/")))
                Directory.CreateDirectory(BelroTo.GetDataPath("cache/"));

            string path = (BelroTo.GetDataPath("cache/" + file + ".json"));

            // A read or parse failure is reported in red to the game and logged, then falls
            // through so the file is rebuilt and overwritten below.
            if (File.Exists(path))
                try
                {
                    returnValue =
                        JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
                    return;
                }
                catch (Exception e)
                {
                    Game.Message($"error while loading file {path}", GuiColor.Red.Value);
                    DebugMessage.Add(e.Message);
                    DebugMessage.Add(e.StackTrace);
                    Game.Message($"recreating {path}", GuiColor.Red.Value);
                }

            // Reached only when the file was missing or failed to load; the factory result is
            // written back indented so the next call reads it instead.
            returnValue = createFunc.Invoke();
            File.WriteAllText(path, JsonConvert.SerializeObject(returnValue,
                Formatting.Indented));
        }

        public static void LoadBsonData<T>(string file, Func<T> createFunc, ref T returnValue)
        {
            if (returnValue != null) return;

            if (!Directory.Exists(BelroTo.GetDataPath("cache/")))
                Directory.CreateDirectory(BelroTo.GetDataPath("cache/"));

            string path = (BelroTo.GetDataPath("cache/" + file + ".bson"));

            // Unlike the JSON path, read errors here are not caught and propagate to the caller.
            if (File.Exists(path))
            {
                using (var reader = new BsonReader(new FileStream(path, FileMode.Open)))
                {
                    var serializer = new JsonSerializer();
                    returnValue =
                        serializer.Deserialize<T>(reader);
                }

                return;
            }

            returnValue = createFunc.Invoke();
            // CreateNew throws if the file already exists; this line is reached only after
            // File.Exists returned false.
            var stream = new FileStream(path, FileMode.CreateNew);
            var bsonSerializer = new JsonSerializer();
            var writer = new BsonWriter(stream);
            bsonSerializer.Serialize(writer, returnValue);
            writer.Close();
            stream.Close();
        }
    }
}
