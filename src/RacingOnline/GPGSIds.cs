/*
 * Holds a constant leaderboard identifier string for other code to reference.
 */
using UnityEngine;

namespace RacingOnline 
{
public static class GPGSIds
{
    public const string leaderboard_top_scores = "LEADERBOARD_ID_PLACEHOLDER";
}
}
