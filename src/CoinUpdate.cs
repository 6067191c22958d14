using UnityEngine;

/// <summary>
/// A coin: lies on the earth half of its map position, and the player's own storm picks it up by touching it.
/// </summary>
public class CoinUpdate : MonoBehaviour {

	void Start () {
		MainManager mainManager = Camera.main.GetComponent<MainManager> ();
		transform.SetParent (transform.position.x < 0 ? mainManager.earthWest.transform : mainManager.earthEast.transform, false);
	}

	void OnTriggerEnter (Collider other) {
		MainManager mainManager = Camera.main.GetComponent<MainManager> ();
		if (other.gameObject == mainManager.mineHurc) {
			mainManager.addCoin (1);
			Destroy (gameObject);
		}
	}
}
