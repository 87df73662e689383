// Stand-in for Firebase Analytics (not Google's code): each event is written to the console.
using UnityEngine;

public static class FirebaseLogEvents
{
    public static void NewScore(int score) { Debug.Log("Analytics: new_score score=" + score); }
    public static void BuyTimePowerup() { Debug.Log("Analytics: buy_time_powerup"); }
    public static void BuySpeedPowerup() { Debug.Log("Analytics: buy_speed_powerup"); }
    public static void PressShareButton() { Debug.Log("Analytics: press_share_button"); }
    public static void CompleteTask(string tree, int task) { Debug.Log("Analytics: complete_task tree=" + tree + " task=" + task); }
    public static void ClaimTask(string tree, int task) { Debug.Log("Analytics: claim_task tree=" + tree + " task=" + task); }
}
