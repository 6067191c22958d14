/*
 * Shows a floating score label. Start pins the text to a canvas layer at the screen point of its
 * spawn. Once TextColor is set, each frame drifts it toward a point 50 pixels higher and fades it
 * out, destroying it once it is nearly transparent.
 */
using UnityEngine;
using UnityEngine.UI;

public class LabelScoreUpdate : MonoBehaviour {

	private Vector3 newPosition;
	private Text textScore;

	private Color textColorBegin;
	private Color textColorEnd;
	private bool beginAnim = false;

	// Use this for initialization
	void Start () {

		textScore = GetComponent (typeof(Text)) as Text;

		Vector3 sp = transform.position;
		sp.z = sp.z + 1;
		Vector3 wp = Camera.main.WorldToScreenPoint (sp);
		newPosition = wp;
		newPosition.y = newPosition.y + 50;

		transform.SetParent (GameObject.Find ("/MainCanvas/Name_layer").transform, false);
		transform.position = wp;
	}

	// Update is called once per frame
	void Update () {

		if (beginAnim) {
			transform.position = Vector3.Lerp (transform.position, newPosition, Time.deltaTime);
			textScore.color = Color.Lerp (textScore.color, textColorEnd, Time.deltaTime);

			// Lerp by deltaTime cuts alpha by about 1.7% per frame at 60 fps, so from 1 it falls
			// below 0.1 after roughly 134 frames, about 2.2 seconds.
			if (textScore.color.a < 0.1f) {
				Destroy (gameObject);
			}
		}
	}

	public Color TextColor {
		get{ return textColorBegin; }
		set{ textColorBegin = value;
			textColorEnd = value;
			textColorEnd.a = 0f;

			GetComponent<Text>().color = textColorBegin;

			beginAnim = true;
		}
	}

}
