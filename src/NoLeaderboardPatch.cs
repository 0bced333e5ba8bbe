/*
 * After each gamemode initializes, leaderboard scoring is turned off for it.
 */
using HarmonyLib;

namespace EatBloodbugs
{
    [HarmonyPatch(typeof(M_Gamemode), "Initialize")]
    internal static class NoLeaderboardPatch
    {
        private static void Postfix(M_Gamemode __instance)
        {
            __instance.allowLeaderboardScoring = false;
        }
    }
}
