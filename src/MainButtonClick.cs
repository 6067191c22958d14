/*
 * Handles in-game button presses, each routed to the MainManager and CameraFollow found on the
 * main camera. Most of them are ignored while MainManager.needReConnect is set. Exiting and
 * continuing after game over go through a scene load or through MainManager's reconnect flow.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#pragma warning disable 219, 414

public class MainButtonClick : MonoBehaviour {

	private bool isReconnecting = false;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void exitGame() {
	
		AudioFX.Instance.buttonTap();

		MainManager mainManager = Camera.main.GetComponent (typeof(MainManager)) as MainManager;
		// An online exit reports the best round wind speed first, then disconnects;
		// MainManager.OnDisconnectedFromPhoton then loads the title scene, because no reconnect is
		// pending.
		if (mainManager.needReConnect) {
			SceneManager.LoadScene("game_title");
		}else if(PhotonNetwork.connected) {
			if (!PhotonNetwork.offlineMode) {
				MenuButtonClick.reportScores (mainManager.RoundWinds);
			}
			PhotonNetwork.Disconnect ();
		}
	}

	public void switchRank() {
	
		if ((Camera.main.GetComponent (typeof(MainManager)) as MainManager).needReConnect) {
			return;
		}

		AudioFX.Instance.buttonTap();

		GameObject objRank = GameObject.Find ("/MainCanvas/Button_rank");
		if (objRank != null) {
			(objRank.GetComponent (typeof(RankUpdate)) as RankUpdate).switchRank ();
		}
	}

	public void skillHide(){
		if ((Camera.main.GetComponent (typeof(MainManager)) as MainManager).needReConnect) {
			return;
		}
		((Camera.main.GetComponent (typeof(CameraFollow)) as CameraFollow).MyHurc.GetComponent (typeof(HurcUpdate)) as HurcUpdate).skillHide ();
	}
	public void skillSprint(){
		if ((Camera.main.GetComponent (typeof(MainManager)) as MainManager).needReConnect) {
			return;
		}
		((Camera.main.GetComponent (typeof(CameraFollow)) as CameraFollow).MyHurc.GetComponent (typeof(HurcUpdate)) as HurcUpdate).skillSprint ();
	}

	public void continueGameOver() {

		// One-shot guard: after the first tap, further taps do nothing. offlineMode is cleared
		// first, but reConnect may set it again for game mode 2 or when there is no internet.
		if (!isReconnecting) {

			AudioFX.Instance.buttonTap();

			PhotonNetwork.offlineMode = false;

			(Camera.main.GetComponent (typeof(MainManager)) as MainManager).reConnect();

			isReconnecting = true;
		}
	}

	public void exitGameOver() {
		
		AudioFX.Instance.buttonTap();

		SceneManager.LoadScene("game_title");

	}

	public void showAdReward() {
	
		AudioFX.Instance.buttonTap();

		AdManager.Instance.showAdVungle ();
	}


}
