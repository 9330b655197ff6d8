/*
 * Tests for the UI sound component. One GameObject carries three audio sources, a menu manager, a
 * sound manager, a game manager and the UI sound component, with private fields wired by
 * reflection. The tests check that page switches, going back and selection play the matching
 * one-shot clip. They also check when menu music starts, stops, or leaves game music playing.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class UISoundsTests
{
    /// <summary>
    /// m_music and m_sound feed the UI component, while m_gameMusic is the sound manager's music
    /// source.
    /// </summary>
    readonly AudioSource m_music, m_sound, m_gameMusic;
    readonly AudioClip m_intro = AudioClip.Create("Intro", 1, 1, 1, false), m_menu = AudioClip.Create("Menu", 1, 1, 1, false);
    readonly Galnovo.EnumArray<UISounds.SOUND, AudioClip> m_clips;
    /// <summary>
    /// The music source is expected to be routed to the "Master/Music" group.
    /// </summary>
    readonly AudioMixer m_mixer = new AudioMixer("Master", "Master/Music", "Master/Other");
    readonly MenuManager m_menus;

    public UISoundsTests()
    {
        Engine.ClearScene();
        GameObject game = new GameObject("Game");
        m_music = game.AddComponent<AudioSource>();
        m_sound = game.AddComponent<AudioSource>();
        m_gameMusic = game.AddComponent<AudioSource>();
        m_menus = game.AddComponent<MenuManager>();

        SoundManager sounds = game.AddComponent<SoundManager>();
        Set(sounds, "m_audioMixer", m_mixer);
        Set(sounds, "m_musicSource", m_gameMusic);
        Set(game.AddComponent<GameManager>(), "m_soundManager", sounds);

        UISounds ui = game.AddComponent<UISounds>();
        // The array is created from the field's own declared type. It holds one clip per SOUND
        // value, so Assert.Same can tell each sound apart.
        m_clips = (Galnovo.EnumArray<UISounds.SOUND, AudioClip>)Activator.CreateInstance(typeof(UISounds).GetField("m_soundClips", BindingFlags.NonPublic | BindingFlags.Instance).FieldType);
        foreach (UISounds.SOUND sound in Enum.GetValues<UISounds.SOUND>())
        {
            m_clips[(int)sound] = AudioClip.Create(sound.ToString(), 1, 1, 1, false);
        }
        Set(ui, "m_soundClips", m_clips);
        Set(ui, "m_musicSource", m_music);
        Set(ui, "m_soundSource", m_sound);
        Set(ui, "m_introMusic", m_intro);
        Set(ui, "m_menuMusic", m_menu);
        // Runs one frame after all fields are set, so frame-driven start-up sees the wiring.
        Engine.RunFrame();
    }

    /// <summary>
    /// Only finds non-public instance fields on the runtime type. A misspelled name makes GetField
    /// return null and SetValue throw.
    /// </summary>
    static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    AudioClip Clip(UISounds.SOUND sound)
    {
        return m_clips[(int)sound];
    }

    [Fact]
    public void MenusAndSelectionPlaySoundsAndMusic()
    {
        // The switch sound is checked after the second page change, and menu music is expected to
        // have started.
        m_menus.GoToPage(PAGE.MAIN);
        m_menus.GoToPage(PAGE.OPTIONS);
        Assert.Same(Clip(UISounds.SOUND.SWITCH_PAGE), m_sound.lastOneShot);
        Assert.True(m_music.isPlaying);
        Assert.Same(m_menu, m_music.clip);
        Assert.Same(m_mixer.FindMatchingGroups("Master/Music")[0], m_music.outputAudioMixerGroup);

        m_menus.GoBack();
        Assert.Same(Clip(UISounds.SOUND.BACK), m_sound.lastOneShot);

        GkEventSystem events = new GameObject("Events").AddComponent<GkEventSystem>();
        GameObject button = new GameObject("Button");
        events.SetSelectedGameObject(button);
        Assert.Same(Clip(UISounds.SOUND.SELECT), m_sound.lastOneShot);
        // After the page change, selecting the same button leaves SWITCH_PAGE as the last
        // one-shot, so that selection does not replace the page sound.
        m_menus.GoToPage(PAGE.CREDITS);
        events.SetSelectedGameObject(button);
        Assert.Same(Clip(UISounds.SOUND.SWITCH_PAGE), m_sound.lastOneShot);
    }

    [Fact]
    public void MenuMusicRules()
    {
        m_menus.GoToPage(PAGE.MAIN);
        // With only one page visited, GoBack does not play BACK.
        m_menus.GoBack();
        Assert.Same(Clip(UISounds.SOUND.SWITCH_PAGE), m_sound.lastOneShot);

        // In game mode, opening options does not start menu music.
        GameManager.Instance.GameMode = new InGameGameMode();
        m_menus.GoToPage(PAGE.OPTIONS);
        Assert.False(m_music.isPlaying);

        // Menu music does not interrupt game music that is already playing.
        UISounds.PlayMenuMusic(true);
        m_gameMusic.Play();
        UISounds.PlayMenuMusic(true);
        Assert.True(m_gameMusic.isPlaying);

        // After the intro, a menu music call stops game music and plays the menu clip.
        UISounds.PlayIntroMusic();
        UISounds.PlayMenuMusic(true);
        Assert.False(m_gameMusic.isPlaying);
        Assert.True(m_music.isPlaying);
        Assert.Same(m_menu, m_music.clip);
    }
}
