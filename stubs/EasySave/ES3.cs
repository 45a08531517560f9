// Stand-in for Easy Save 3's ES3 class (Moodkie), written from this project's calls; not the package's code.
// One default save file, SaveFile.es3 in the save folder: a JSON object of key → value, read and written whole on each call.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

public static class ES3
{
    const string FileName = "SaveFile.es3";

    public static bool KeyExists(string key) => SaveFolder.Read(FileName).ContainsKey(key);

    /// <summary>The value saved under key; throws KeyNotFoundException if there is none.</summary>
    public static T Load<T>(string key)
    {
        var data = SaveFolder.Read(FileName);
        if (!data.TryGetPropertyValue(key, out var node))
            throw new KeyNotFoundException($"Key \"{key}\" was not found in file \"{FileName}\".");
        return node == null ? default : node.Deserialize<T>();
    }

    /// <summary>The value saved under key, or defaultValue if there is none.</summary>
    public static T Load<T>(string key, T defaultValue)
    {
        var data = SaveFolder.Read(FileName);
        if (!data.TryGetPropertyValue(key, out var node)) return defaultValue;
        return node == null ? default : node.Deserialize<T>();
    }

    public static void Save<T>(string key, T value)
    {
        var data = SaveFolder.Read(FileName);
        data[key] = JsonSerializer.SerializeToNode(value);
        SaveFolder.Write(FileName, data);
    }
}
