// Stand-in for UnityEngine.Audio.AudioMixer, written from this project's calls; not Unity's code.
// No sound device: the mixer keeps its exposed float parameters so the values set can be read back.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : ScriptableObject
    {
        readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        /// <summary>Declares an exposed parameter with its start value (what the mixer asset holds; used by the scene builder).</summary>
        public void AddExposedParameter(string name, float value) => exposed[name] = value;

        /// <summary>Sets an exposed parameter; false if the mixer exposes no parameter of that name.</summary>
        public bool SetFloat(string name, float value)
        {
            if (!exposed.ContainsKey(name)) return false;
            exposed[name] = value;
            return true;
        }

        /// <summary>Reads an exposed parameter; false if the mixer exposes no parameter of that name.</summary>
        public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);
    }
}
