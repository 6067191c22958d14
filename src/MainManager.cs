/*
 * Runs one round of the world. Awake measures the earth mesh and picks the wind direction and
 * spawn limits. Start restores saved totals, spawns the player's hurc on open sea, has the master
 * client spawn shared coins, clouds and stuff, and spawns local drops, clouds and offline robots;
 * coroutines then top these up. Counters persist to PlayerPrefs, and reConnect with the Photon
 * callbacks leads back into a fresh game_main.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainManager : Photon.PunBehaviour {

	public GameObject earth;
	public GameObject earthWest;
	public GameObject earthEast;
	public GameObject preHurcRobot;

	public GameObject preDrop;
	public GameObject preLabelScore;
	public static int MAX_CLOUDS;
	public static int MAX_MYCLOUDS = 30;
	public static int MAX_COIN = 20;
	public static int MAX_MYROBOT = 5;
	public static int MAX_ROBOT = 15;

	public static int MAX_STUFF_LAND = 40;
	public static int MAX_STUFF_SEA = 20;
	public static int MAX_DROP = 100;

	public static Vector3 EarthSize;
	public static float HalfEarthWidth;
	public static float QuarterEarthWidth;
	public static float LimitEarthHeight;

	public static Vector3 WindyDirection;

	public static int SKILL_COIN_HIDE = 10;
	public static int SKILL_COIN_SPRINT = 5;

	/// <summary>
	/// All BoxColliders on the earth object; a point inside any of them counts as land. The first
	/// two are treated apart: land stuff is never placed inside them.
	/// </summary>
	private BoxCollider[] landBC;

	public GameObject textCoin;
	public GameObject textScore;

	private float roundWinds;

	private bool needClearRobot = false;

	public GameObject imageTips;
	private Coroutine imageTipsAnimBegin;
	private Coroutine imageTipsAnimEnd;

	/// <summary>
	/// Hurc GameObjects ranked by sortHurcList; each entry must be a GameObject with a HurcUpdate
	/// for the comparer's casts to work.
	/// </summary>
	public ArrayList hurcList { get; set; }

	public GameObject mineHurc{get; set;}

	public bool needReConnect {
		get;
		set;
	}

	public int coinNum{ get; set; }
	public int scoreNum{ get; set; }
	public int killedNum { get; set; }
	public int roundScore { get; set; }
	public int roundKilled { get; set; }

	/// <summary>
	/// Keeps the highest value assigned: setting 120 and then 90 leaves 120. Start zeroes the
	/// backing field directly, since the setter cannot lower it.
	/// </summary>
	public float RoundWinds {
		get{ return roundWinds; }
		set{ 
			if (value > roundWinds) {
				roundWinds = value;
			}
		} 
	}

	// Use this for initialization
	void Awake () {
		hurcList = new ArrayList ();
		coinNum = 0;
		scoreNum = 0;
		killedNum = 0;
		mineHurc = null;

		// Spawn points span x in [-HalfEarthWidth, HalfEarthWidth] and z in [-40, 40]; for an
		// earth 200 units wide, x runs from -100 to 100 and QuarterEarthWidth is 50.
		EarthSize = earth.GetComponent<Renderer> ().bounds.size;
		HalfEarthWidth = EarthSize.x / 2.0f;
		QuarterEarthWidth = HalfEarthWidth / 2.0f;
		LimitEarthHeight = 40.0f;
		// Online rooms share one wind direction through room properties; offline play rolls its
		// own and uses fewer coins and clouds. The limits are static, so each round sets its own.
		if (!PhotonNetwork.offlineMode && PhotonNetwork.connected) {
			WindyDirection = (Vector3)PhotonNetwork.room.CustomProperties ["WindyDirection"];
			MAX_COIN = 20;
			MAX_MYCLOUDS = 30;
		} else {
			WindyDirection = new Vector3 (Random.Range (-1f, 1f), 0, Random.Range (-1f, 1f));
			MAX_COIN = 10;
			MAX_MYCLOUDS = 26;
		}

	}

	// Use this for initialization
	void Start () {
		landBC = earth.GetComponents<BoxCollider> ();

		needReConnect = false;
		needClearRobot = false;

		roundScore = 0;
		roundKilled = 0;
		roundWinds = 0.0f;
		coinNum = PlayerPrefs.GetInt("hurc_prefs_coin", 0);
		scoreNum = PlayerPrefs.GetInt ("hurc_prefs_score", 0);
		killedNum = PlayerPrefs.GetInt ("hurc_prefs_totalkilled", 0);

		textCoin.GetComponent<Text>().text = coinNum.ToString();
		textScore.GetComponent<Text>().text = scoreNum.ToString();

		// All spawning below requires Photon to report connected, which it also does in offline
		// mode; otherwise only the refill coroutines and the ads start.
		if (PhotonNetwork.connected) {
			
			// Rejection sampling: draws random points until one lies outside every land collider,
			// so the player's hurc starts at sea.
			while (true) {
				Vector3 randomPos = new Vector3 (Random.Range(-HalfEarthWidth, HalfEarthWidth), 0.3f, Random.Range(-LimitEarthHeight, LimitEarthHeight));
				bool isOnLand = false;
				for (int j = 0; j < landBC.Length; j++) {
					if (landBC [j].bounds.Contains (randomPos)) {
						isOnLand = true;
						break;
					}
				}
				if (isOnLand) {
					continue;
				} else {
					// The instantiation data is an int from 2 to 6 (Random.Range excludes the
					// upper int bound) and whether the spawn lies in the z >= 0 half.
					GameObject hurc = PhotonNetwork.Instantiate ("pre_hurc", 
						                  randomPos, 
						                  Quaternion.Euler (0.0f, 0.0f, 0.0f), 
						                  0, new object[]{ Random.Range (2, 7), randomPos.z >= 0f });

					(Camera.main.GetComponent (typeof(CameraFollow)) as CameraFollow).MyHurc = hurc;

					break;
				}

			}

			// Only the master client creates scene objects, so shared clouds, coins and stuff
			// exist once per room rather than once per player.
			if (PhotonNetwork.isMasterClient) {
				for (int i = 0; i < MAX_CLOUDS; i++) {
					PhotonNetwork.InstantiateSceneObject ("pre_cloud_" + Random.Range (1, 6), 
						Vector3.zero, 
						Quaternion.identity, 
						0, new object[]{ Random.Range (0.001f, 0.01f), Random.Range (0, 360f) });
				}

				for (int i = 0; i < MAX_COIN; i++) {
					Vector3 randomPos = new Vector3 (Random.Range(-HalfEarthWidth, HalfEarthWidth), 0.3f, Random.Range(-LimitEarthHeight, LimitEarthHeight));
					PhotonNetwork.InstantiateSceneObject ("pre_coin", 
						randomPos, 
						Quaternion.Euler (-90f, 0.0f, 0.0f), 
						0, null);
				}

				for (int i = 0; i < MAX_STUFF_LAND; i++) {
					Vector3 randomPos = new Vector3 (Random.Range(-HalfEarthWidth, HalfEarthWidth), 0.1f, Random.Range(-LimitEarthHeight, LimitEarthHeight));
					bool isOnLand = false;
					// Starting j at 2 skips the first two colliders, so a point that lies only
					// inside those is rejected; i-- repeats the iteration until exactly
					// MAX_STUFF_LAND land items are placed.
					for (int j = 2; j < landBC.Length; j++) {
						if (landBC [j].bounds.Contains (randomPos)) {
							isOnLand = true;
							break;
						}
					}
					if (isOnLand) {
						// Land stuff carries an int from 1 to 30 and sea stuff an int from 100 to
						// 111, each with a float in [0.2, 0.6].
						PhotonNetwork.InstantiateSceneObject ("pre_stuff", 
							randomPos, 
							Quaternion.identity, 
							0, new object[]{ Random.Range (1, 31), Random.Range (0.2f, 0.6f) });
					} else {
						i--;
						continue;
					}
				}

				for (int i = 0; i < MAX_STUFF_SEA; i++) {
					Vector3 randomPos = new Vector3 (Random.Range(-HalfEarthWidth, HalfEarthWidth), 0.1f, Random.Range(-LimitEarthHeight, LimitEarthHeight));
					bool isOnSea = true;
					for (int j = 0; j < landBC.Length; j++) {
						if (landBC [j].bounds.Contains (randomPos)) {
							isOnSea = false;
							break;
						}
					}
					if (isOnSea) {
						PhotonNetwork.InstantiateSceneObject ("pre_stuff", 
							randomPos, 
							Quaternion.identity, 
							0, new object[]{ Random.Range (100, 112), Random.Range (0.2f, 0.6f) });
					} else {
						i--;
						continue;
					}
				}
					
			}

			// Drops, local clouds and robots use plain Instantiate, so each client holds its own
			// copies, which are not synced over the network.
			for (int i = 0; i < MAX_DROP; i++) {
				Instantiate (preDrop, Vector3.zero, Quaternion.identity);
			}
			for (int i = 0; i < MAX_MYCLOUDS; i++) {
				Instantiate (Resources.Load ("pre_mycloud_" + Random.Range (1, 6)), Vector3.zero, Quaternion.identity);
			}
			// Offline robots get wind speeds up to 800, far above the 180 cap used for the robots
			// that checkHurc adds to lonely online rooms.
			if (PhotonNetwork.offlineMode) {
				for (int i = 0; i < MAX_ROBOT; i++) {
					Vector3 randomPos = new Vector3 (Random.Range(-HalfEarthWidth, HalfEarthWidth), 0.3f, Random.Range(-LimitEarthHeight, LimitEarthHeight));
					GameObject ro = Instantiate (preHurcRobot, randomPos, Quaternion.identity);
					RobotUpdate rou = ro.GetComponent (typeof(RobotUpdate)) as RobotUpdate;
					rou.setWindSpeed (Random.Range (HurcUpdate.HURC_WINDS_MIN, 800.0f));
				}
			}
		} else {
		}

		// The coroutines loop for as long as this object runs; checkHurc starts only for online
		// game mode 1.
		StartCoroutine ("checkCoin");
		StartCoroutine ("checkStuff");
		StartCoroutine ("checkDrop");
		StartCoroutine ("checkMyclouds");

		if (MenuNet.GameMode == 1 && !PhotonNetwork.offlineMode) {
			StartCoroutine ("checkHurc");
		}

		AdManager.Instance.showAdBanner ();
		AdManager.Instance.requestAdVungle ();
		AdManager.Instance.requestAdInterstitial ();
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Stopping both fades first lets a new tip replace one mid-animation; the panel and its white
	/// text restart fully transparent.
	/// </summary>
	public void showTips(string str, float showTime = 5f) {
		if (imageTipsAnimBegin != null) {
			StopCoroutine (imageTipsAnimBegin);
		}
		if (imageTipsAnimEnd != null) {
			StopCoroutine (imageTipsAnimEnd);
		}
		imageTips.GetComponent<Image> ().color = new Color (0, 0, 0, 0);
		Text textTipsTitle = imageTips.GetComponentInChildren<Text> ();
		textTipsTitle.text = str;
		textTipsTitle.color = new Color (1f, 1f, 1f, 0.0f);
		imageTips.SetActive (true);
		imageTipsAnimBegin = StartCoroutine ("showTipsBegin", showTime);
	}

	/// <summary>
	/// Sixty steps of 0.01 bring alpha to 0.6, not 1. Each wait lasts at least a frame, so at 60
	/// fps the fade takes about a second; the text copies the panel's alpha in white.
	/// </summary>
	IEnumerator showTipsBegin(float showTime) {
		for (int i = 0; i < 60; i++) {
			yield return new WaitForSeconds (0.01f);
			Color newColor = imageTips.GetComponent<Image> ().color;
			newColor.a += 0.01f;
			imageTips.GetComponent<Image> ().color = newColor;
			newColor.r = 1f;
			newColor.g = 1f;
			newColor.b = 1f;
			imageTips.GetComponentInChildren<Text> ().color = newColor;
		}

		// The fade-out handle is stored so a later showTips can stop it; showTipsEnd removes the
		// same 0.6 and then hides the panel.
		yield return new WaitForSeconds (showTime);
		imageTipsAnimEnd = StartCoroutine ("showTipsEnd");
	}


	IEnumerator showTipsEnd() {
		for (int i = 0; i < 60; i++) {
			yield return new WaitForSeconds (0.01f);
			Color newColor = imageTips.GetComponent<Image> ().color;
			newColor.a -= 0.01f;
			imageTips.GetComponent<Image> ().color = newColor;
			newColor.r = 1f;
			newColor.g = 1f;
			newColor.b = 1f;
			imageTips.GetComponentInChildren<Text> ().color = newColor;
		}

		imageTips.SetActive (false);

	}

	/// <summary>
	/// Fills the game-over board with the round's best wind speed truncated to whole mph, the kills
	/// and the score, then shows an interstitial ad.
	/// </summary>
	public void gameOver() {
		GameObject.Find ("/MainCanvas").transform.Find ("Panel_gameover").gameObject.SetActive (true);
		GameObject.Find ("/MainCanvas").transform.Find ("Panel_gameover").Find ("Panel_board/Text_valwinds").GetComponent<Text> ().text = ((int)roundWinds) + " mph";
		GameObject.Find ("/MainCanvas").transform.Find ("Panel_gameover").Find ("Panel_board/Text_valkilled").GetComponent<Text> ().text = roundKilled.ToString();
		GameObject.Find ("/MainCanvas").transform.Find ("Panel_gameover").Find ("Panel_board/Text_valscore").GetComponent<Text> ().text = roundScore.ToString();

		AdManager.Instance.showAdInterstitial ();

		// Scores are reported and the reward offer is scheduled unless this is game mode 1 played
		// offline.
		if (MenuNet.GameMode != 1 || !PhotonNetwork.offlineMode) {
			MenuButtonClick.reportScores (roundWinds);
			StartCoroutine ("showRewardButton");
		}

	}

	/// <summary>
	/// After two seconds, swaps the score board for the reward panel only if a Vungle ad has
	/// loaded; otherwise the board stays.
	/// </summary>
	IEnumerator showRewardButton() {
		yield return new WaitForSeconds (2.0f);
		if (AdManager.Instance.isAdVungleLoaded ()) {
			GameObject.Find ("/MainCanvas").transform.Find ("Panel_gameover").Find ("Panel_board").gameObject.SetActive (false);	
			GameObject.Find ("/MainCanvas").transform.Find ("Panel_gameover").Find ("Panel_reward").gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Each add updates the saved total and saves it to PlayerPrefs at once; coins and score also
	/// refresh their labels, while kills have no label here.
	/// </summary>
	public void addCoin(int val) {
		coinNum += val;
		textCoin.GetComponent<Text>().text = coinNum.ToString();
		PlayerPrefs.SetInt ("hurc_prefs_coin", coinNum);
	}

	public void addKilled(int val) {
		killedNum += val;
		roundKilled += val;
		PlayerPrefs.SetInt ("hurc_prefs_totalkilled", killedNum);
	}

	public void addScore(int val) {
		scoreNum += val;
		roundScore += val;
		textScore.GetComponent<Text>().text = scoreNum.ToString();
		PlayerPrefs.SetInt ("hurc_prefs_score", scoreNum);
	}

	/// <summary>
	/// Every 12 seconds, if the player is alone in the room, tops up to MAX_MYROBOT + 1 hurcs,
	/// counting the player's own. With 1 present and MAX_MYROBOT 5, it adds 5 robots and shows a
	/// tip; with 4 present, it adds 2.
	/// </summary>
	IEnumerator checkHurc() {
		while(true) {
			yield return new WaitForSeconds (12f);
			if (PhotonNetwork.connected && PhotonNetwork.room != null) {
				if (PhotonNetwork.room.PlayerCount == 1) {
					int hurcCount = GameObject.FindGameObjectsWithTag ("TAG_HURC").Length;
					if (hurcCount == 1) {
						showTips ("You are so lonely, " + MAX_MYROBOT + " robots join the world!", 5f);
					}
					if (hurcCount < MAX_MYROBOT + 1) {
						for (int i = 0; i < MAX_MYROBOT + 1 - hurcCount; i++) {
							Vector3 randomPos = new Vector3 (Random.Range(-HalfEarthWidth, HalfEarthWidth), 0.3f, Random.Range(-LimitEarthHeight, LimitEarthHeight));
							GameObject ro = Instantiate (preHurcRobot, randomPos, Quaternion.identity);
							RobotUpdate rou = ro.GetComponent (typeof(RobotUpdate)) as RobotUpdate;
							// These robots get wind speeds up to 180, sensitivity in [6, 8] and a
							// max speed scale of 0.68.
							rou.setWindSpeed (Random.Range (HurcUpdate.HURC_WINDS_MIN, 180.0f));
							rou.robotSensitivity = Random.Range (6f, 8.0f);
							rou.robotMaxSpeedScale = 0.68f;
						}
					}
					// Marks that robots exist. The first check that then sees other players
					// destroys every hurc carrying a RobotUpdate and shows a tip, once.
					needClearRobot = true;
				} else {
					if (needClearRobot) {
						showTips ("A new player join the world, robots gone.", 5f);
						GameObject[] allHurc = GameObject.FindGameObjectsWithTag ("TAG_HURC");
						for (int i = 0; i < allHurc.Length; i++) {
							if (allHurc [i] != null) {
								if ((allHurc [i].GetComponent (typeof(RobotUpdate)) as RobotUpdate) != null) {
									Destroy (allHurc [i]);
								}
							}
						}
						needClearRobot = false;
					}
				}
			}
		}
	}

	IEnumerator checkCloud() {

		while(true) {
			yield return new WaitForSeconds (10.0f);
			if (PhotonNetwork.isMasterClient) {
				int cloudCount = GameObject.FindGameObjectsWithTag ("TAG_CLOUD").Length;
				if (cloudCount < MAX_CLOUDS) {
					for (int i = 0; i < MAX_CLOUDS - cloudCount; i++) {
						PhotonNetwork.InstantiateSceneObject ("pre_cloud_" + Random.Range (1,6), 
							Vector3.zero, 
							Quaternion.identity, 
							0, new object[]{ Random.Range (0.001f, 0.01f), Random.Range (0, 360f)});
					}
				}
			}
		}
	}

	/// <summary>
	/// Every 5 seconds the master client counts TAG_COIN objects and spawns the shortfall at random
	/// points, on land or sea.
	/// </summary>
	IEnumerator checkCoin() {
		while (true) {
			yield return new WaitForSeconds (5.0f);
			if (PhotonNetwork.isMasterClient) {
				int coinCount = GameObject.FindGameObjectsWithTag ("TAG_COIN").Length;
				if (coinCount < MAX_COIN) {
					for (int i = 0; i < MAX_COIN - coinCount; i++) {
						Vector3 randomPos = new Vector3 (Random.Range(-HalfEarthWidth, HalfEarthWidth), 0.3f, Random.Range(-LimitEarthHeight, LimitEarthHeight));
						PhotonNetwork.InstantiateSceneObject ("pre_coin", 
							randomPos, 
							Quaternion.Euler (-90f, 0.0f, 0.0f), 
							0, null);
					}
				}
			}
		}
	}

	IEnumerator checkDrop() {
		while (true) {
			yield return new WaitForSeconds (20.0f);
			int dropCount = GameObject.FindGameObjectsWithTag ("TAG_DROP").Length;
			if (dropCount < MAX_DROP) {
				for (int i = 0; i < MAX_DROP - dropCount; i++) {
					Instantiate (preDrop, Vector3.zero, Quaternion.identity);
				}
			}
		}
	}

	/// <summary>
	/// Every 30 seconds, counts every object tagged TAG_CLOUD and adds local clouds until that
	/// count reaches MAX_MYCLOUDS.
	/// </summary>
	IEnumerator checkMyclouds() {
		while (true) {
			yield return new WaitForSeconds (30.0f);
			int mycloudsCount = GameObject.FindGameObjectsWithTag ("TAG_CLOUD").Length;
			if (mycloudsCount < MAX_MYCLOUDS) {
				for (int i = 0; i < MAX_MYCLOUDS - mycloudsCount; i++) {
					Instantiate (Resources.Load("pre_mycloud_" + Random.Range (1, 6)), Vector3.zero, Quaternion.identity);
				}
			}
		}
	}

	IEnumerator checkStuff() {
		while (true) {
			yield return new WaitForSeconds (10.0f);
			if (PhotonNetwork.isMasterClient) {
				int stuffCount = GameObject.FindGameObjectsWithTag ("TAG_STUFF").Length;
				// Refills the combined land and sea total; each new item's kind follows where its
				// random point falls, so the split is not held at 40 and 20.
				if (stuffCount < MAX_STUFF_LAND + MAX_STUFF_SEA) {
					for (int i = 0; i < MAX_STUFF_LAND + MAX_STUFF_SEA - stuffCount; i++) {
						Vector3 randomPos = new Vector3 (Random.Range(-HalfEarthWidth, HalfEarthWidth), 0.1f, Random.Range(-LimitEarthHeight, LimitEarthHeight));
						bool isOnLand = false;
						for (int j = 0; j < landBC.Length; j++) {
							if (landBC [j].bounds.Contains (randomPos)) {
								isOnLand = true;
								break;
							}
						}
						if (isOnLand) {
							// A point inside one of the first two colliders is discarded and
							// retried through i--, matching the land rule in Start.
							for (int j = 0; j < 2; j++) {
								if (landBC [j].bounds.Contains (randomPos)) {
									isOnLand = false;
									break;
								}
							}
							if (!isOnLand) {
								i--;
								continue;
							}
							PhotonNetwork.InstantiateSceneObject ("pre_stuff", 
								randomPos, 
								Quaternion.identity, 
								0, new object[]{ Random.Range (1, 31), Random.Range (0.2f, 0.6f) });
						} else {
							PhotonNetwork.InstantiateSceneObject ("pre_stuff", 
								randomPos, 
								Quaternion.identity, 
								0, new object[]{ Random.Range (100, 112), Random.Range (0.2f, 0.6f) });
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Sorts in place by descending wind speed; ties compare equal and ArrayList.Sort is not
	/// stable, so tied hurcs may swap.
	/// </summary>
	public void sortHurcList() {
		hurcList.Sort (new hurcComparerClass ());
	}

	/// <summary>
	/// Rank is 1-based after a fresh sort, with the fastest at 1. It is 0 when mineHurc is null or
	/// absent from hurcList, since IndexOf gives -1.
	/// </summary>
	public int getMineRank() {
		sortHurcList ();
		if (mineHurc != null) {
			return (hurcList.IndexOf (mineHurc) + 1);
		} else {
			return 0;
		}
	}

    public class hurcComparerClass : IComparer {
        int IComparer.Compare( object a, object b ) {
	        HurcUpdate c = ((GameObject)a).GetComponent<HurcUpdate>();
	        HurcUpdate d = ((GameObject)b).GetComponent<HurcUpdate>();
			if (c.windSpeed > d.windSpeed) return -1;
			if (c.windSpeed < d.windSpeed) return 1;
			else return (0);
		}
	}


	/// <summary>
	/// With a reconnect pending, the scene stays so reConnect can take over; otherwise any
	/// disconnect, including one from exitGame, returns to the title.
	/// </summary>
	public override void OnDisconnectedFromPhoton() {
		if (needReConnect) {
		} else {
			SceneManager.LoadScene("game_title");
		}
	}

	public override void OnLeftRoom() {
	}

	/// <summary>
	/// Does nothing unless needReConnect is set. Game mode 2 or no internet forces offline play,
	/// which loads game_main at once; online play connects and continues in OnConnectedToMaster. A
	/// random hue from 0 to 359 becomes the player's myColor.
	/// </summary>
	public void reConnect() {

		if (!needReConnect) {
			return;
		}

		if (MenuNet.GameMode == 2 || Application.internetReachability == NetworkReachability.NotReachable) {
			PhotonNetwork.offlineMode = true;
		}

		PhotonNetwork.player.NickName = PlayerPrefs.GetString ("hurc_myname", "Player");
		ExitGames.Client.Photon.Hashtable playerProp = new ExitGames.Client.Photon.Hashtable ();
		playerProp.Add ("myColor", Random.Range (0f, 359f));
		PhotonNetwork.player.SetCustomProperties (playerProp);

		if (PhotonNetwork.offlineMode) {
			PhotonNetwork.LoadLevel ("game_main");
		} else {
			PhotonNetwork.ConnectUsingSettings (MenuNet.OnlineVersion);
		}

	}

	public override void OnLeftLobby() {
	}

	/// <summary>
	/// A room was joined during a reconnect, whether it was found, created or a party room, so
	/// game_main reloads through Photon.
	/// </summary>
	public override void OnJoinedRoom() {
		if (needReConnect) {
				
			if (PhotonNetwork.room.PlayerCount >= 1) {
				PhotonNetwork.LoadLevel ("game_main");
			}
		}
	}

	/// <summary>
	/// Game mode 3 joins or creates the party room named in PlayerPrefs; other modes join a random
	/// room and fall back to OnPhotonRandomJoinFailed. New rooms carry the WindyDirection that
	/// Awake reads.
	/// </summary>
	public override void OnConnectedToMaster() {
		if (needReConnect) {
			if (MenuNet.GameMode == 3) {
				ExitGames.Client.Photon.Hashtable newProp = new ExitGames.Client.Photon.Hashtable ();
				newProp.Add("gtype", 1);
				newProp.Add ("WindyDirection", new Vector3 (Random.Range (-1f, 1f), 0, Random.Range (-1f, 1f)));
				RoomOptions newRoomOptions = new RoomOptions ();
				newRoomOptions.CustomRoomProperties = newProp;
				newRoomOptions.MaxPlayers = MenuNet.MaxPlayersParty;
				newRoomOptions.IsOpen = true;

				PhotonNetwork.JoinOrCreateRoom (PlayerPrefs.GetString ("hurc_partyroom", string.Empty), 
					newRoomOptions, 
					null);
			} else {
				PhotonNetwork.JoinRandomRoom (null, MenuNet.MaxPlayers);
			}
		}
	}

	/// <summary>
	/// No open room matched, so this creates an unnamed open room with a fresh wind direction and
	/// gtype 1; joining it leads to OnJoinedRoom.
	/// </summary>
	public override void OnPhotonRandomJoinFailed(object[] codeAndMsg) {
		ExitGames.Client.Photon.Hashtable newProp = new ExitGames.Client.Photon.Hashtable ();
		newProp.Add("gtype", 1);
		newProp.Add ("WindyDirection", new Vector3 (Random.Range (-1f, 1f), 0, Random.Range (-1f, 1f)));
		RoomOptions newRoomOptions = new RoomOptions ();
		newRoomOptions.CustomRoomProperties = newProp;
		newRoomOptions.MaxPlayers = MenuNet.MaxPlayers;
		newRoomOptions.IsOpen = true;
		PhotonNetwork.CreateRoom (null, 
			newRoomOptions, 
			null);

	}

	/// <summary>
	/// A failure to reach the server falls back to offline mode, so reConnect loads game_main
	/// offline when a reconnect is pending.
	/// </summary>
	public override void OnFailedToConnectToPhoton(DisconnectCause cause) {
		PhotonNetwork.offlineMode = true;
		reConnect ();
	}

}
