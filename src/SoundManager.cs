using UnityEngine;
using UnityEngine.Audio;

public class SoundManager : MonoBehaviour
{
    [SerializeField] protected AudioMixer m_audioMixer = null;
    [SerializeField] protected AudioSource m_musicSource = null;

    public AudioMixer AudioMixer { get { return m_audioMixer; } }

    public void StopMusic()
    {
        m_musicSource.Stop();
    }
}
