using UnityEngine;

/// <summary>
/// A coin: the player's own storm picks it up by touching it.
/// </summary>
public class CoinUpdate : MonoBehaviour {

	void OnTriggerEnter (Collider other) {
		MainManager mainManager = Camera.main.GetComponent<MainManager> ();
		if (other.gameObject == mainManager.mineHurc) {
			mainManager.addCoin (1);
			Destroy (gameObject);
		}
	}
}
