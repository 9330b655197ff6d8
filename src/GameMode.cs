public class GameMode
{
}

/// <summary>
/// The mode while playing.
/// </summary>
public class InGameGameMode : GameMode
{
}
