// The engine's part that the Unity editor holds for the game: the prefabs and the game_main scene,
// built in code with the names and components that the scripts look up. Art is blank placeholders.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GameScenes
{
	/// <summary>The map's land, as (centre, size): 0 and 1 the polar ice, then the continents.</summary>
	static readonly (Vector3 center, Vector3 size)[] Land =
	{
		(new Vector3(0, 0, 41), new Vector3(180, 2, 8)),
		(new Vector3(0, 0, -41), new Vector3(180, 2, 8)),
		(new Vector3(-50, 0, 12), new Vector3(24, 2, 30)),
		(new Vector3(-40, 0, -18), new Vector3(12, 2, 24)),
		(new Vector3(10, 0, 0), new Vector3(20, 2, 36)),
		(new Vector3(15, 0, 22), new Vector3(30, 2, 12)),
		(new Vector3(50, 0, 16), new Vector3(40, 2, 20)),
		(new Vector3(70, 0, -20), new Vector3(14, 2, 10)),
	};

	public static void Register()
	{
		GameObject label = Prefab(Ui("pre_label_name", null, typeof(Text)));
		GameObject score = Prefab(Ui("pre_label_score", null, typeof(Text), typeof(LabelScoreUpdate)));
		Prefab(Storm("pre_hurc", label, typeof(PhotonView), typeof(HurcUpdate)));
		GameObject robot = Prefab(Storm("pre_hurc_robot", label, typeof(RobotUpdate)));
		Prefab(Thing("pre_coin", "TAG_COIN", Vector3.one, typeof(BoxCollider), typeof(CoinUpdate)));
		Prefab(Thing("pre_stuff", "TAG_STUFF", Vector3.one));
		GameObject drop = Prefab(Thing("pre_drop", "TAG_DROP", Vector3.one));
		for (int i = 1; i <= 5; i++)
		{
			Prefab(Thing("pre_mycloud_" + i, "TAG_CLOUD", new Vector3(3 + i, 1, 2 + i), typeof(BoxCollider), typeof(CloudUpdate)));
		}
		for (int i = 2; i <= 6; i++)
		{
			Resources.Add("hur_" + i, new Texture { name = "hur_" + i });
			Resources.Add("hur_" + i + "_st", new Texture { name = "hur_" + i + "_st" });
		}
		SceneManager.Register("game_title", () => { });
		SceneManager.Register("game_main", () => BuildMain(robot, drop, score));
	}

	static GameObject Prefab(GameObject go)
	{
		Resources.Add(go.name, go);
		return go;
	}

	static GameObject Ui(string name, GameObject parent, params Type[] components)
	{
		GameObject go = new GameObject(name, components.Prepend(typeof(RectTransform)).ToArray());
		go.transform.SetParent(parent?.transform, false);
		return go;
	}

	static GameObject Thing(string name, string tag, Vector3 scale, params Type[] components)
	{
		GameObject go = new GameObject(name, components) { tag = tag };
		go.transform.localScale = scale;
		return go;
	}

	static GameObject Storm(string name, GameObject label, params Type[] scripts)
	{
		GameObject go = Thing(name, "TAG_HURC", Vector3.one, typeof(MeshRenderer), typeof(BoxCollider));
		go.GetComponent<MeshRenderer>().meshSize = new Vector3(1, 0, 1);
		new GameObject("wave", typeof(ParticleSystem)).transform.SetParent(go.transform, false);
		new GameObject("burst", typeof(ParticleSystem)).transform.SetParent(go.transform, false);
		foreach (Type t in scripts)
		{
			go.AddComponent(t);
		}
		HurcUpdate hurc = go.GetComponent<HurcUpdate>();
		hurc.photonView = go.GetComponent<PhotonView>();
		hurc.preLabelName = label;
		hurc.hudbgColorNormal = new Color(0, 0, 0, 0.5f);
		hurc.hudbgColorGreen = new Color(0, 0.6f, 0, 0.5f);
		hurc.hudbgColorRed = new Color(0.6f, 0, 0, 0.5f);
		hurc.buttonSkillNormalColor = new Color(1, 1, 1, 1);
		hurc.buttonSkillActiveColor = new Color(1, 0.8f, 0, 1);
		return go;
	}

	static Text Label(string name, GameObject parent, string text = "")
	{
		Text t = Ui(name, parent, typeof(Text)).GetComponent<Text>();
		t.text = text;
		return t;
	}

	static void BuildMain(GameObject robot, GameObject drop, GameObject score)
	{
		GameObject earth = new GameObject("earth", typeof(MeshRenderer)) { tag = "TAG_LAND" };
		earth.GetComponent<MeshRenderer>().meshSize = new Vector3(180, 0, 90);
		foreach ((Vector3 center, Vector3 size) in Land)
		{
			BoxCollider box = earth.AddComponent<BoxCollider>();
			box.center = center;
			box.size = size;
		}

		AudioFX fx = new GameObject("AudioFX", typeof(AudioSource), typeof(AudioFX)).GetComponent<AudioFX>();
		foreach (FieldInfo f in typeof(AudioFX).GetFields())
		{
			if (f.FieldType == typeof(AudioClip))
			{
				f.SetValue(fx, new AudioClip { name = f.Name.Substring(4) });
			}
		}

		GameObject canvas = Ui("MainCanvas", null);
		Ui("Name_layer", canvas);
		GameObject hud = Ui("Panel_hud", canvas, typeof(Image));
		((RectTransform)hud.transform).sizeDelta = new Vector2(300, 60);
		Label("Text_mph", hud);
		Label("Text_cat", hud, "TROPICAL DEPRESSION");
		Label("Text_name", hud);
		Ui("Image_indc", hud, typeof(Image));
		Ui("Button_skill_hide", canvas, typeof(Image));
		Ui("Button_skill_sprint", canvas, typeof(Image));
		Ui("Button_exit", canvas, typeof(Image));
		GameObject rank = Ui("Button_rank", canvas, typeof(RankUpdate));
		((RectTransform)rank.transform).sizeDelta = new Vector2(180, 40);
		((RectTransform)rank.transform).anchoredPosition = new Vector2(-120, -30);
		Label("Text_info", Ui("rank_info", rank));
		GameObject detail = Ui("rank_detail", rank);
		detail.SetActive(false);
		foreach (string row in new[] { "rank_1", "rank_2", "rank_3", "rank_4", "rank_5", "rank_6", "rank_me" })
		{
			GameObject r = Ui(row, detail);
			Label("Text_rno", r);
			Label("Text_rname", r);
			Label("Text_rspeed", r);
		}
		GameObject over = Ui("Panel_gameover", canvas);
		over.SetActive(false);
		GameObject board = Ui("Panel_board", over);
		Label("Text_valwinds", board);
		Label("Text_valkilled", board);
		Label("Text_valscore", board);
		Ui("Button_continue", over, typeof(Image));
		Ui("Button_leave", over, typeof(Image));
		GameObject reward = Ui("Panel_reward", over);
		reward.SetActive(false);
		Ui("Button_reward", reward, typeof(Image));
		GameObject tips = Ui("Panel_tips", canvas, typeof(Image));
		Label("Text_tips", tips);
		tips.SetActive(false);

		GameObject camera = new GameObject("Main Camera", typeof(Camera), typeof(MainManager), typeof(CameraFollow), typeof(MainButtonClick)) { tag = "MainCamera" };
		camera.transform.position = new Vector3(0, 10, 0);
		MainManager mm = camera.GetComponent<MainManager>();
		mm.earth = earth;
		mm.earthWest = new GameObject("earth_west");
		mm.earthEast = new GameObject("earth_east");
		mm.preHurcRobot = robot;
		mm.preDrop = drop;
		mm.preLabelScore = score;
		mm.textCoin = Label("Text_coin", canvas, "0").gameObject;
		mm.textScore = Label("Text_score", canvas, "0").gameObject;
		mm.imageTips = tips;
	}
}
