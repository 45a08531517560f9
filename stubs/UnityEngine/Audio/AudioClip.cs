// Stand-in for UnityEngine.AudioClip, written from this project's calls; not Unity's code.
// No sound device: a clip is a name and a length.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float lengthValue;

        AudioClip() { }

        /// <summary>A clip of lengthSamples samples per channel at frequency Hz (the scene builder makes its placeholders this way).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (frequency <= 0) throw new System.ArgumentException("frequency must be positive", nameof(frequency));
            return new AudioClip { name = name, lengthValue = (float)lengthSamples / frequency };
        }

        /// <summary>Length in seconds.</summary>
        public float length => lengthValue;
    }
}
