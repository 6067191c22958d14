using UnityEngine;

/// <summary>
/// A local cloud: starts at a random point of the map and drifts with the world's wind, on the earth
/// half it is over, wrapping in x and held in z as the robots are.
/// </summary>
public class CloudUpdate : MonoBehaviour {

	public float driftSpeed = 0.5f;

	private MainManager mainManager;

	void Start () {
		mainManager = Camera.main.GetComponent<MainManager> ();
		Vector3 pos = new Vector3 (Random.Range (-MainManager.HalfEarthWidth, MainManager.HalfEarthWidth), 0.2f, Random.Range (-MainManager.LimitEarthHeight, MainManager.LimitEarthHeight));
		transform.SetParent (pos.x < 0 ? mainManager.earthWest.transform : mainManager.earthEast.transform, false);
		transform.localPosition = pos;
	}

	void Update () {
		Vector3 pos = transform.localPosition + MainManager.WindyDirection * (driftSpeed * Time.deltaTime);
		if (Mathf.Abs (pos.x) > MainManager.HalfEarthWidth) {
			pos.x += pos.x < 0 ? MainManager.EarthSize.x : -MainManager.EarthSize.x;
		}
		pos.z = Mathf.Max (Mathf.Min (pos.z, MainManager.LimitEarthHeight), -MainManager.LimitEarthHeight);
		bool crossed = (pos.x < 0) != (transform.localPosition.x < 0);
		transform.localPosition = pos;
		if (crossed) {
			transform.SetParent (pos.x < 0 ? mainManager.earthWest.transform : mainManager.earthEast.transform, false);
		}
	}
}
