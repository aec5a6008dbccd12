// Stand-in for the Google Play Games plugin's basic API types (client settings, popup placement, achievement details, status types), written for this game's calls.
using System;

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        private PlayGamesClientConfiguration()
        {
        }

        public class Builder
        {
            public Builder EnableSavedGames()
            {
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }

    public enum Gravity
    {
        TOP,
    }

    public enum DataSource
    {
        ReadCacheOrNetwork,
    }

    /// <summary>
    /// A request's outcome code. The game only passes it on.
    /// </summary>
    public enum CommonStatusCodes
    {
    }

    /// <summary>
    /// A player's play statistics. The game only passes them on.
    /// </summary>
    public class PlayerStats
    {
    }

    public class Achievement
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public ulong Points { get; set; }
        public DateTime LastModifiedTime { get; set; }
    }
}
