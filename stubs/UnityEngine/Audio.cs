// Stands in for the Unity engine's audio: no sound is played, sources keep what they were asked.
using System;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Not Unity's: the clip last asked of PlayOneShot.
        /// </summary>
        public AudioClip lastOneShot { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
            lastOneShot = clip;
        }
    }

    public sealed class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name };
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>
    /// Not Unity's: the mixer is made from its group paths, such as "Master/Music".
    /// </summary>
    public class AudioMixer : Object
    {
        private readonly string[] m_paths;
        private readonly AudioMixerGroup[] m_groups;

        public AudioMixer(params string[] groupPaths)
        {
            m_paths = groupPaths;
            m_groups = Array.ConvertAll(groupPaths, path => new AudioMixerGroup { name = path.Substring(path.LastIndexOf('/') + 1) });
        }

        /// <summary>
        /// The groups whose path starts with subPath, in the order given.
        /// </summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return Enumerable.Range(0, m_paths.Length).Where(i => m_paths[i].StartsWith(subPath)).Select(i => m_groups[i]).ToArray();
        }
    }

    public class AudioMixerGroup : Object
    {
    }
}
