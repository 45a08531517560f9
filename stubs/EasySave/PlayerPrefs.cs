// Stand-in for UnityEngine.PlayerPrefs, written from this project's calls; not Unity's code.
// Kept in PlayerPrefs.json in the save folder (see SaveFolder), read on each Get and written on each Set.
namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            var data = SaveFolder.Read(FileName);
            return data.TryGetPropertyValue(key, out var node) && node != null ? node.GetValue<float>() : defaultValue;
        }

        /// <summary>
        /// This writes at once, unlike Unity's, which saves on quit or Save.
        /// </summary>
        public static void SetFloat(string key, float value)
        {
            var data = SaveFolder.Read(FileName);
            data[key] = value;
            SaveFolder.Write(FileName, data);
        }
    }
}
