/*
 * Plays menu music and short interface sound effects through two audio sources on one shared
 * instance that the static methods reach. Start subscribes to menu navigation and selection
 * events. A page change plays a switch or back sound and then decides whether menu music should
 * play. A selection change plays the select sound.
 */
using UnityEngine;

public class UISounds : Galnovo.Singleton<UISounds>
{

    [System.Serializable]
    protected class SoundSourceArray : Galnovo.EnumArray<SOUND, AudioClip> { }

    public enum SOUND
    {
        SELECT,
        VALID,
        GO,
        BACK,
        SWITCH_PAGE,
        POPUP
    }

    [Header("Sources")]
    [SerializeField] protected AudioSource m_musicSource = null;
    [SerializeField] protected AudioSource m_soundSource = null;

    [Header("Music")]
    [SerializeField] protected AudioClip m_introMusic = null;
    [SerializeField] protected AudioClip m_menuMusic = null;

    [Header("Sounds")]
    [SerializeField] protected SoundSourceArray m_soundClips = null;

    public static void PlayIntroMusic()
    {
        Instance.m_musicSource.clip = Instance.m_introMusic;
        Instance.m_musicSource.Play();
    }

    public static void PlayMenuMusic(bool active)
    {
        // Both sources are routed to their mixer groups on every call, each taking the first group
        // that its path matches.
        Instance.m_musicSource.outputAudioMixerGroup = GameManager.Instance.SoundManager.AudioMixer.FindMatchingGroups("Master/Music")[0];
        Instance.m_soundSource.outputAudioMixerGroup = GameManager.Instance.SoundManager.AudioMixer.FindMatchingGroups("Master/Other")[0];

        if (active == false)
        {
            Instance.m_musicSource.Stop();
            return;
        }

        // Restarts only when stopped or when another clip is loaded, so repeated page changes
        // don't restart menu music from the beginning; the SoundManager's music is stopped first.
        if (!Instance.m_musicSource.isPlaying || Instance.m_musicSource.clip != Instance.m_menuMusic)
        {
            GameManager.Instance.SoundManager.StopMusic();
            Instance.m_musicSource.clip = Instance.m_menuMusic;
            Instance.m_musicSource.Play();
        }
    }

    public static void PlaySound(SOUND sound)
    {
        // The enum value indexes the clip array, so clips must follow SOUND's declaration order,
        // e.g. POPUP is index 5.
        Instance.m_soundSource.PlayOneShot(Instance.m_soundClips[(int)sound]);
    }

    protected void Start()
    {
        MenuManager.RegisterOnNextMenu(OnNextMenu, true);
        MenuManager.RegisterOnPreviousMenu(OnPreviousMenu, true);

        GkEventSystem.RegisterOnChangeSelection(OnChangeSelection, true);
    }

    protected void OnNextMenu(PAGE newPage)
    {
        PlaySound(SOUND.SWITCH_PAGE);

        // Menu music stops while the game mode is InGameGameMode and plays in any other mode.
        PlayMenuMusic(!(GameManager.Instance.GameMode is InGameGameMode));
    }

    protected void OnPreviousMenu(PAGE newPage)
    {
        PlaySound(SOUND.BACK);

        PlayMenuMusic(!(GameManager.Instance.GameMode is InGameGameMode));
    }

    protected void OnChangeSelection()
    {
        PlaySound(SOUND.SELECT);
    }


}
