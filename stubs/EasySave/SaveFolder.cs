// Stand-in helper shared by the Easy Save 3 and PlayerPrefs stand-ins, written from this project's needs; not Unity's or the package's code.
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    /// <summary>The folder both save stores use: $GAME_SAVE_DIR if set, else save/ under the working folder (read on each call).</summary>
    internal static class SaveFolder
    {
        public static string PathOf(string fileName)
        {
            var dir = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
            if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Directory.GetCurrentDirectory(), "save");
            return Path.Combine(dir, fileName);
        }

        /// <summary>The JSON object kept in the file, or an empty one if the file does not exist.</summary>
        public static JsonObject Read(string fileName)
        {
            var path = PathOf(fileName);
            if (!File.Exists(path)) return new JsonObject();
            var text = File.ReadAllText(path);
            return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text).AsObject();
        }

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static void Write(string fileName, JsonObject data)
        {
            var path = PathOf(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, data.ToJsonString(Options));
        }
    }
}
