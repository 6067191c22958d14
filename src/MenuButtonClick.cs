using UnityEngine;

public class MenuButtonClick : MonoBehaviour {

	public static string LEADERBOARD_WINDS = "hurc_winds";

	/// <summary>
	/// Reports a round's peak wind speed, in whole mph, to the leaderboard.
	/// </summary>
	public static void reportScores (float winds) {
		Social.ReportScore ((long)winds, LEADERBOARD_WINDS, success => {});
	}
}
