using UnityEngine;

public class GameManager : Galnovo.Singleton<GameManager>
{
    [SerializeField] protected SoundManager m_soundManager = null;

    public SoundManager SoundManager { get { return m_soundManager; } }

    /// <summary>
    /// Set by the game as it moves between the menus and play.
    /// </summary>
    public GameMode GameMode { get; set; }
}
