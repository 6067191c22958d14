/*
 * Drives a ranking panel that switches between a compact info view ("rank_info") and a six-row
 * leaderboard ("rank_detail") by animating its RectTransform size and anchored position.
 * switchRank sets a hide or show flag, and Update eases the rect toward the matching target each
 * frame, swapping the child panels at the right moment. About once a second, Update refreshes
 * whichever view is active from MainManager's hurcList. Rows come from Photon owner data for
 * networked hurricanes or from RobotUpdate fields for robots, and a separate row shows the local
 * player.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankUpdate : MonoBehaviour
{
	bool needHideList;
	bool needShowList;
	Vector2 hideSize;
	Vector2 hidePos;
	Vector2 showSize;
	Vector2 showPos;

	float timeCount;

	MainManager mainManager;

	// Use this for initialization
	void Start ()
	{
		needHideList = false;
		needShowList = false;

		// Collapsed and expanded rect targets: the expanded rect is 128 taller and its y sits 64
		// lower, half that growth.
		hideSize = new Vector2(180, 40);
		hidePos = new Vector2(-120, -30);
		showSize = new Vector2(180, 168);
		showPos = new Vector2(-120, -94);

		timeCount = 0;

		mainManager = Camera.main.GetComponent<MainManager>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// While a reconnect is pending nothing animates and the refresh timer does not advance.
		if (mainManager.needReConnect)
		{
			return;
		}

		if (needHideList)
		{
			RectTransform rt = GetComponent<RectTransform>();

			// Lerping by 5×deltaTime closes a fixed fraction of the remaining gap each frame, so
			// the rect only approaches the target; V2Equal ends the animation once it is close
			// enough.
			rt.sizeDelta = Vector2.Lerp(rt.sizeDelta, hideSize, 5.0F * Time.deltaTime);
			rt.anchoredPosition = Vector2.Lerp(rt.anchoredPosition, hidePos, 5.0F * Time.deltaTime);

			if (V2Equal(rt.sizeDelta, hideSize) && V2Equal(rt.anchoredPosition, hidePos))
			{
				needHideList = false;
			}
		}
		else if (needShowList)
		{
			RectTransform rt = GetComponent<RectTransform>();

			rt.sizeDelta = Vector2.Lerp(rt.sizeDelta, showSize, 5.0F * Time.deltaTime);
			rt.anchoredPosition = Vector2.Lerp(rt.anchoredPosition, showPos, 5.0F * Time.deltaTime);

			// The detail list appears only after the growth finishes, while switchRank swaps to
			// the info view before shrinking, so the list is not drawn inside a small rect.
			if (V2Equal(rt.sizeDelta, showSize) && V2Equal(rt.anchoredPosition, showPos))
			{
				transform.Find("rank_info").gameObject.SetActive(false);
				transform.Find("rank_detail").gameObject.SetActive(true);

				needShowList = false;
			}
		}

		timeCount += Time.deltaTime;

		// The refresh runs on the first frame after more than one second has built up, and the
		// timer keeps counting during animations.
		if (timeCount > 1)
		{
			if (transform.Find("rank_detail").gameObject.activeSelf)
			{
				mainManager.sortHurcList();

				PhotonPlayer pp = mainManager.mineHurc.GetComponent<PhotonView>().owner;
				Color tmpColor;
				Transform t;
				Text ui;

				// Rows are numbered by position in the sorted list and capped at six; a null entry
				// leaves its row with its previous contents.
				for (int i = 0; i < mainManager.hurcList.Count && i < 6; i++)
				{
					GameObject tmpObj = (GameObject) mainManager.hurcList[i];


					if (tmpObj == null)
						continue;

					if (PhotonNetwork.connected && tmpObj.GetComponent<PhotonView>() != null)
					{
						pp = tmpObj.GetComponent<PhotonView>().owner;
						// Players with no owner get hue 66 and no name; otherwise the hue comes from the
						// owner's "myColor" custom property, which must be a float for the cast.
						tmpColor = ColorHSV.GetRandomColor(pp == null ? 66 : (float) pp.CustomProperties["myColor"], 200.0F / 255.0F, 220.0F / 255.0F);
						t = transform.Find("rank_detail/rank_" + (i + 1));
						ui = t.Find("Text_rno").GetComponent<Text>();
						ui.text = (i + 1).ToString();
						ui.color = tmpColor;
						ui = t.Find("Text_rname").GetComponent<Text>();
						ui.text = pp == null ? "" : pp.NickName;
						ui.color = tmpColor;
						ui = t.Find("Text_rspeed").GetComponent<Text>();
						ui.text = (int) tmpObj.GetComponent<HurcUpdate>().windSpeed + " mph";
						ui.color = tmpColor;
						t.gameObject.SetActive(true);
					}
					else if (tmpObj.GetComponent<RobotUpdate>() != null)
					{
						RobotUpdate ru = tmpObj.GetComponent<RobotUpdate>();
						t = transform.Find("rank_detail/rank_" + (i + 1));
						ui = t.Find("Text_rno").GetComponent<Text>();
						ui.text = (i + 1).ToString();
						ui.color = ru.myColor;
						ui = t.Find("Text_rname").GetComponent<Text>();
						ui.text = ru.robotName;
						ui.color = ru.myColor;
						ui = t.Find("Text_rspeed").GetComponent<Text>();
						ui.text = (int) ru.windSpeed + " mph";
						ui.color = ru.myColor;
						t.gameObject.SetActive(true);
					}
				}

				// Rows past the list length are hidden; for example, with four hurricanes, rows 5
				// and 6 are turned off.
				for (int i = mainManager.hurcList.Count + 1; i <= 6; i++)
				{
					t = transform.Find("rank_detail/rank_" + i);
					t.gameObject.SetActive(false);
				}

				pp = mainManager.mineHurc.GetComponent<PhotonView>().owner;
				// The rank_me row shows the local player, with the number from getMineRank, even
				// when that rank is outside the top six.
				tmpColor = ColorHSV.GetRandomColor((float) pp.CustomProperties["myColor"], 200.0F / 255.0F, 220.0F / 255.0F);
				t = transform.Find("rank_detail/rank_me");
				ui = t.Find("Text_rno").GetComponent<Text>();
				ui.text = mainManager.getMineRank().ToString();
				ui.color = tmpColor;
				ui = t.Find("Text_rname").GetComponent<Text>();
				ui.text = pp.NickName;
				ui.color = tmpColor;
				ui = t.Find("Text_rspeed").GetComponent<Text>();
				ui.text = (int) mainManager.mineHurc.GetComponent<HurcUpdate>().windSpeed + " mph";
				ui.color = tmpColor;
			}
			else if (PhotonNetwork.offlineMode)
			{
				// In offline mode the compact view shows "Survival" when GameMode is 2 and
				// "Offline" otherwise, instead of a rank.
				transform.Find("rank_info/Text_info").GetComponent<Text>().text = MenuNet.GameMode == 2 ? "Survival" : "Offline";
			}
			else
			{
				// Online, the compact view shows the local rank over the total count, for example
				// "3 / 8".
				transform.Find("rank_info/Text_info").GetComponent<Text>().text = mainManager.getMineRank() + " / " + mainManager.hurcList.Count;
			}

			timeCount = 0;
		}
	}

	public void switchRank()
	{
		if (transform.Find("rank_detail").gameObject.activeSelf)
		{
			transform.Find("rank_detail").gameObject.SetActive(false);
			transform.Find("rank_info").gameObject.SetActive(true);
			needHideList = true;
		}
		else
		{
			needShowList = true;
		}
	}

	/// <summary>
	/// This compares the squared distance with 0.1, so two vectors count as equal within about
	/// 0.316 units.
	/// </summary>
	private bool V2Equal(Vector2 a, Vector2 b) 
	{
	    return Vector2.SqrMagnitude(a - b) < 0.1F;
	}

}
