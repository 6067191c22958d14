using UnityEngine;

/// <summary>
/// Keeps the main camera over the player's storm.
/// </summary>
public class CameraFollow : MonoBehaviour {

	public GameObject MyHurc { get; set; }

	void LateUpdate () {
		if (MyHurc != null) {
			Vector3 pos = transform.position;
			pos.x = MyHurc.transform.position.x;
			pos.z = MyHurc.transform.position.z;
			transform.position = pos;
		}
	}
}
