// Stand-in for Steam (SteamManager and Steamworks.SteamUserStats): always initialised, keeps the
// achievements in memory for the run. No Steam service is reached. Not Steamworks' code.
using System.Collections.Generic;

public class SteamManager
{
    public static bool Initialized => true;
}

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly HashSet<string> m_setAchieved = new HashSet<string>();
        private static readonly HashSet<string> m_setStored = new HashSet<string>();

        public static bool GetAchievement(string strName, out bool bAchieved)
        {
            bAchieved = m_setAchieved.Contains(strName);
            return true;
        }

        public static bool SetAchievement(string strName)
        {
            m_setAchieved.Add(strName);
            return true;
        }

        /// <summary>Achievements set since the last StoreStats count as stored from here on.</summary>
        public static bool StoreStats()
        {
            m_setStored.UnionWith(m_setAchieved);
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (bAchievementsToo) { m_setAchieved.Clear(); m_setStored.Clear(); }
            return true;
        }

        /// <summary>The achievements stored so far, for the host to show.</summary>
        public static IEnumerable<string> GetStored() => m_setStored;

        internal static void Reset() => ResetAllStats(true);
    }
}
