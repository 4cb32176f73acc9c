// Stand-in for the Unity engine (GameObjects and components): only the members the game calls; not the engine.
using System.Collections.Generic;

namespace UnityEngine
{
    // Plays nothing: Play() is only counted.
    public class AudioSource : Behaviour
    {
        public float pitch { get; set; } = 1f;
        public float volume { get; set; } = 1f;
        public int PlayCount;
        public void Play() => PlayCount++;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new();
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
