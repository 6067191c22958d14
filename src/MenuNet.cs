/// <summary>
/// The title screen's settings that the game scene reads.
/// </summary>
public static class MenuNet {

	// 1 play, 2 survival (always offline), 3 party (a named room)
	public static int GameMode = 1;
	public static string OnlineVersion = "1.0";
	public static byte MaxPlayers = 8;
	public static byte MaxPlayersParty = 4;
}
