// Stand-in for the phone's share sheet: writes the message that would be shared.
using UnityEngine;

public static class ShareScript
{
    public static void ShareText(int score)
    {
        Debug.Log("Share: I stacked " + score + " vases! Can you stack more?");
    }
}
