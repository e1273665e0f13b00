using System;

namespace MayonakaMayoiga
{
    /// <summary>
    /// The settings and progress that every scene reads from the game's services.
    /// </summary>
    public interface IGameState
    {
        float SEVolume { get; set; }
        float MusicVolume { get; set; }
        bool IsAutoDush { get; set; }
        bool IsFullScreen { get; set; }
        string CurrentStageName { get; }
        TimeSpan TotalTime { get; }
    }
}
