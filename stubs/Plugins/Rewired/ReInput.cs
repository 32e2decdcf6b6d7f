// Stand-in for the Rewired input library: ReInput (players, controllers, time, user data store).
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        static PlayerHelper playerHelper = new PlayerHelper();
        static ControllerHelper controllerHelper = new ControllerHelper();
        static readonly TimeHelper timeHelper = new TimeHelper();
        static UserDataStore dataStore = new UserDataStore();

        public static PlayerHelper players { get { return playerHelper; } }
        public static ControllerHelper controllers { get { return controllerHelper; } }
        public static TimeHelper time { get { return timeHelper; } }
        public static UserDataStore userDataStore { get { return dataStore; } }

        /// <summary>
        /// Rewired's ReInput has no such method. EngineLoop.Reset finds it by name and calls it, so
        /// each reset brings new players with empty maps, a new keyboard and mouse, and a save
        /// count of zero. The time helper is kept.
        /// </summary>
        static void ResetStatics()
        {
            playerHelper = new PlayerHelper();
            controllerHelper = new ControllerHelper();
            dataStore = new UserDataStore();
        }

        public sealed class PlayerHelper
        {
            readonly Dictionary<int, Player> players = new Dictionary<int, Player>();

            internal PlayerHelper()
            {
            }

            /// <summary>Players are made on first request; a negative id has none.</summary>
            public Player GetPlayer(int playerId)
            {
                if (playerId < 0)
                {
                    return null;
                }
                Player player;
                if (!players.TryGetValue(playerId, out player))
                {
                    player = new Player();
                    players[playerId] = player;
                }
                return player;
            }
        }

        /// <summary>The one keyboard and mouse, shared by every player.</summary>
        public sealed class ControllerHelper
        {
            readonly Keyboard keyboard = new Keyboard();
            readonly Mouse mouse = new Mouse();

            internal ControllerHelper()
            {
            }

            public Keyboard Keyboard { get { return keyboard; } }
            public Mouse Mouse { get { return mouse; } }
        }

        public sealed class TimeHelper
        {
            internal TimeHelper()
            {
            }

            public float unscaledTime { get { return Time.unscaledTime; } }
        }
    }

    /// <summary>Stores the players' maps; here it only counts the saves asked of it.</summary>
    public class UserDataStore
    {
        public int saveCount { get; private set; }

        public void Save()
        {
            saveCount++;
        }
    }
}
