// The start: does the engine's part for the game's scripts on the stand-ins. It builds the scenes,
// reads typed commands, turns them into the player's joystick and button taps, runs frames and
// prints the screen after each command.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Random = UnityEngine.Random;

public class GameHost
{
	/// <summary>The scene's buttons: the typed word, where the button is, and what tapping it calls.</summary>
	static readonly (string word, string path, Action<MainButtonClick> tap)[] Buttons =
	{
		("hide", "Button_skill_hide", b => b.skillHide()),
		("sprint", "Button_skill_sprint", b => b.skillSprint()),
		("rank", "Button_rank", b => b.switchRank()),
		("exit", "Button_exit", b => b.exitGame()),
		("continue", "Panel_gameover/Button_continue", b => b.continueGameOver()),
		("leave", "Panel_gameover/Button_leave", b => b.exitGameOver()),
		("reward", "Panel_gameover/Panel_reward/Button_reward", b => b.showAdReward()),
	};

	readonly Dictionary<string, (PhotonPlayer player, GameObject storm)> peers = new Dictionary<string, (PhotonPlayer, GameObject)>();

	public static void Main(string[] args)
	{
		int prefs = Array.IndexOf(args, "--prefs");
		GameHost host = new GameHost(args.Contains("--refuse"), prefs >= 0 ? args[prefs + 1] : "playerprefs.txt");
		Console.WriteLine(host.Screen());
		for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
		{
			Console.WriteLine(host.Run(line));
		}
	}

	/// <summary>Shows the title, ending any scene before it, and starts the other stand-ins afresh.</summary>
	public GameHost(bool refuse, string prefsFile)
	{
		GameScenes.Register();
		SceneManager.LoadScene("game_title");
		Engine.Frame();
		PlayerPrefs.path = prefsFile;
		PhotonServer.Start(refuse);
		AdManager.Instance = new AdManager();
		Screen(); // clears what an earlier run heard, showed and reported
	}

	/// <summary>Carries out one typed command, lets a tenth of a second pass (but after wait), and returns the screen.</summary>
	public string Run(string line)
	{
		string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string said = "";
		try
		{
			said = w.Length == 0 ? "" : Do(w);
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
		{
			said = "usage: play [mode] [name] [room] | move DX DZ [SCALE] | stop | wait SECONDS | hide | sprint | rank | exit | continue | leave | reward"
				+ " | peer NAME X Z MPH | peer NAME rpc METHOD [ARG] | peer NAME leave | quit\n";
		}
		return said + Screen();
	}

	string Do(string[] w)
	{
		HurcUpdate mine = Mine();
		string scene = SceneManager.GetActiveScene().name;
		switch (w[0])
		{
			case "play":
				if (scene != "game_title")
				{
					return "play starts a round from the title screen\n";
				}
				if (w.Length > 3)
				{
					PlayerPrefs.SetString("hurc_partyroom", w[3]);
				}
				Play(w.Length > 1 ? int.Parse(w[1]) : 1, w.Length > 2 ? w[2] : PlayerPrefs.GetString("hurc_myname", "Player"));
				break;
			case "move":
			case "stop":
				if (mine == null)
				{
					return "no storm to steer\n";
				}
				if (w[0] == "move")
				{
					mine.moveDirection = new Vector3(F(w[1]), 0, F(w[2])).normalized;
				}
				mine.moveSpeedScale = w[0] == "stop" ? 0f : w.Length > 3 ? F(w[3]) : 1f;
				break;
			case "wait":
				Engine.Run(F(w[1]));
				return "";
			case "peer":
				string said = Peer(w);
				if (said != "")
				{
					return said;
				}
				break;
			default:
				(string word, string path, Action<MainButtonClick> tap) button = Buttons.FirstOrDefault(b => b.word == w[0]);
				if (button.word == null)
				{
					return "unknown command " + w[0] + "\n";
				}
				if (OnCanvas(button.path) == null)
				{
					return "no " + w[0] + " button on the screen\n";
				}
				button.tap(Camera.main.GetComponent<MainButtonClick>());
				break;
		}
		Engine.Run(0.1f);
		return "";
	}

	/// <summary>What the title screen does on play (it also keeps mode 3's party room): mode, name and colour, offline mode, a room, the game scene.</summary>
	static void Play(int mode, string name)
	{
		MenuNet.GameMode = mode;
		PlayerPrefs.SetString("hurc_myname", name);
		PhotonNetwork.player.NickName = name;
		PhotonNetwork.player.SetCustomProperties(new Hashtable { ["myColor"] = Random.Range(0f, 359f) });
		PhotonNetwork.offlineMode = true;
		PhotonNetwork.JoinRandomRoom(null, 0);
		PhotonNetwork.LoadLevel("game_main");
	}

	/// <summary>A remote player: it joins this client's room with its storm, sends the state its
	/// HurcUpdate writes (position on the map, wind speed), calls an RPC on its storm, or leaves.</summary>
	string Peer(string[] w)
	{
		string name = w[1];
		peers.TryGetValue(name, out (PhotonPlayer player, GameObject storm) peer);
		if (w[2] == "leave")
		{
			if (peer.player != null)
			{
				PhotonServer.Leave(peer.player);
			}
			peers.Remove(name);
		}
		else if (w[2] == "rpc")
		{
			if (peer.storm == null)
			{
				return "no storm of " + name + "\n";
			}
			peer.storm.GetComponent<PhotonView>().RPC(w[3], PhotonTargets.All, w.Skip(4).Select(Arg).ToArray());
		}
		else
		{
			Vector3 pos = new Vector3(F(w[2]), 0.3f, F(w[3]));
			if (peer.storm == null)
			{
				PhotonPlayer p = PhotonServer.Join(name, new Hashtable { ["myColor"] = Random.Range(0f, 359f) });
				if (p == null)
				{
					return "no online room for " + name + " to join\n";
				}
				peers[name] = peer = (p, PhotonServer.Instantiate(p, "pre_hurc", pos, new object[] { Random.Range(2, 7), pos.z >= 0f }));
			}
			PhotonServer.Send(peer.player, pos, F(w[4]));
		}
		return "";
	}

	static string Offset(float d) => (d < 0 ? "" : "+") + d.ToString("0.0", CultureInfo.InvariantCulture);

	static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	static object Arg(string s) => bool.TryParse(s, out bool b) ? b : float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : s;

	static HurcUpdate Mine()
	{
		Camera camera = Camera.main;
		GameObject storm = camera == null ? null : camera.GetComponent<CameraFollow>().MyHurc;
		return storm == null ? null : storm.GetComponent<HurcUpdate>();
	}

	/// <summary>A shown object of the main canvas, by its path there; null when it isn't on the screen.</summary>
	static GameObject OnCanvas(string path) => GameObject.Find("/MainCanvas/" + path);

	static string Text(string path) => OnCanvas(path)?.GetComponent<Text>().text;

	static string Row(string path) =>
		$"{Text(path + "/Text_rno"),3} {Text(path + "/Text_rname"),-12} {Text(path + "/Text_rspeed")}";

	/// <summary>What the player sees; then what was heard, shown and reported since the last screen.</summary>
	public string Screen()
	{
		StringBuilder s = new StringBuilder();
		string scene = SceneManager.GetActiveScene().name;
		s.AppendLine("== " + scene + (scene == "game_title" ? " (the title screen is not in these scripts: type play [mode] [name])" : ""));
		Room room = PhotonNetwork.room;
		s.AppendLine("network  " + (PhotonNetwork.offlineMode ? "offline" : room != null ? $"online, room {room.Name}, {room.PlayerCount} player(s)" : PhotonNetwork.connected ? "connected" : "not connected"));
		if (scene == "game_main")
		{
			Vector2 needle = OnCanvas("Panel_hud/Image_indc").GetComponent<RectTransform>().anchoredPosition;
			s.AppendLine($"HUD      {Text("Panel_hud/Text_name")} | {Text("Panel_hud/Text_mph")} mph | {Text("Panel_hud/Text_cat")} | needle {needle.x:0}");
			s.AppendLine($"coins    {Text("Text_coin")} | score {Text("Text_score")}");
			if (OnCanvas("Button_rank/rank_detail") == null)
			{
				s.AppendLine("rank     " + Text("Button_rank/rank_info/Text_info"));
			}
			foreach (string row in new[] { "rank_1", "rank_2", "rank_3", "rank_4", "rank_5", "rank_6", "rank_me" })
			{
				if (OnCanvas("Button_rank/rank_detail/" + row) != null)
				{
					s.AppendLine((row == "rank_me" ? "me  " : "rank ") + Row("Button_rank/rank_detail/" + row));
				}
			}
			if (Text("Panel_tips/Text_tips") is string tip)
			{
				s.AppendLine("tip      " + tip);
			}
			if (OnCanvas("Panel_gameover/Panel_board") != null)
			{
				s.AppendLine($"GAME OVER  peak {Text("Panel_gameover/Panel_board/Text_valwinds")} | kills {Text("Panel_gameover/Panel_board/Text_valkilled")} | score {Text("Panel_gameover/Panel_board/Text_valscore")} | continue, leave");
			}
			if (OnCanvas("Panel_gameover/Panel_reward") != null)
			{
				s.AppendLine("GAME OVER  a reward video is offered | reward, continue, leave");
			}
			HurcUpdate mine = Mine();
			if (mine != null)
			{
				Vector3 p = mine.transform.position, e = mine.posInEarth;
				Material look = mine.GetComponent<MeshRenderer>().materials[0];
				s.AppendLine($"storm    at x {p.x:0.0} z {p.z:0.0} | posInEarth x {e.x:0.0} z {e.z:0.0} | {look.GetTexture("_MainTex")?.name}"
					+ (look.GetTextureScale("_MainTex").y < 0 ? " northern" : " southern") + (mine.isSkillHide ? " | hidden" : "") + (mine.isSkillSprint ? " | sprinting" : ""));
				s.AppendLine("near     " + string.Join(" | ", new[] { Near("coin", "TAG_COIN", 1, mine), Near("cloud", "TAG_CLOUD", 1, mine), Near("storms", "TAG_HURC", 3, mine) }.Where(n => n != "")));
			}
			s.AppendLine("storms   " + GameObject.FindGameObjectsWithTag("TAG_HURC").Length + " alive");
		}
		Heard(s, "sounds   ", AudioSource.played);
		Heard(s, "ads      ", AdManager.Instance.calls);
		Heard(s, "reported ", Social.reported);
		return s.ToString();
	}

	/// <summary>Stands in for the drawn map: the nearest drawn objects of a tag, other than the player's storm,
	/// each with its offset from it, x then z; a storm also with its name label and wind.</summary>
	static string Near(string title, string tag, int count, HurcUpdate mine)
	{
		Vector3 p = mine.transform.position;
		IEnumerable<string> near = GameObject.FindGameObjectsWithTag(tag)
			.Where(g => g != mine.gameObject && (tag != "TAG_HURC" || g.GetComponent<Renderer>().enabled))
			.OrderBy(g => Vector3.Distance(g.transform.position, p)).Take(count)
			.Select(g => (g.GetComponent<HurcUpdate>() is HurcUpdate h ? $"{(h is RobotUpdate r ? r.robotName : h.GetComponent<PhotonView>().owner.NickName)} {(int)h.windSpeed} mph " : "")
				+ Offset(g.transform.position.x - p.x) + " " + Offset(g.transform.position.z - p.z));
		return near.Any() ? title + " " + string.Join(", ", near) : "";
	}

	static void Heard(StringBuilder s, string title, List<string> items)
	{
		if (items.Count > 0)
		{
			s.AppendLine(title + string.Join(", ", items));
			items.Clear();
		}
	}
}
