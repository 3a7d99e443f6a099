// Stand-in for the Unity engine: AudioMixer, holding its exposed parameters by name (0 dB until set), and AudioMixerGroup.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        internal AudioMixer() { }

        public bool GetFloat(string name, out float value)
        {
            values.TryGetValue(name, out value);
            return true;
        }

        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup() { }
    }
}
