using UnityEngine;

public static class GlobalMarketHelper
{
    // Reports to the platform leaderboard; board 1 is the furthest level, board 2 the total levels won.
    public static void SubmitScore(int mBoard, int mScore)
    {
        Social.ReportScore(mScore, mBoard.ToString(), delegate (bool mSuccess) { });
    }
}
