// Stand-in for the game's ad networks (banner, interstitial and rewarded video): no ad is fetched or
// shown; each call is written down for the host's screen. A video counts as loaded once requested,
// until it is shown.
using System.Collections.Generic;

public class AdManager
{
	public static AdManager Instance = new AdManager();

	public readonly List<string> calls = new List<string>();
	bool videoLoaded;

	public void showAdBanner() { calls.Add("banner shown"); }
	public void requestAdInterstitial() { calls.Add("interstitial requested"); }
	public void showAdInterstitial() { calls.Add("interstitial shown"); }
	public void requestAdVungle()
	{
		videoLoaded = true;
		calls.Add("video requested");
	}
	public bool isAdVungleLoaded() => videoLoaded;
	public void showAdVungle()
	{
		videoLoaded = false;
		calls.Add("video shown");
	}
}
