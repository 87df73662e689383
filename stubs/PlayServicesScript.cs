// Stand-in for Google Play Games services (not Google's code): nobody is signed in; each call
// writes what would open.
using UnityEngine;

public static class PlayServicesScript
{
    public static void SignIn() { Debug.Log("Play Games: sign-in screen would open"); }
    public static void ShowAchievementsUI() { Debug.Log("Play Games: achievements would open"); }
    public static void ShowLeaderboardUI() { Debug.Log("Play Games: leaderboard would open"); }
}
