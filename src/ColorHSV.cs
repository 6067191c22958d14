using UnityEngine;

public class ColorHSV {

	/// <summary>
	/// The colour of a hue in degrees, with saturation and value from 0 to 1, fully opaque.
	/// </summary>
	public static Color GetRandomColor (float hue, float s, float v) {
		float h = (hue % 360f + 360f) % 360f / 60f;
		int sector = (int)h;
		float f = h - sector;
		float p = v * (1f - s);
		float q = v * (1f - s * f);
		float t = v * (1f - s * (1f - f));
		switch (sector) {
		case 0:
			return new Color (v, t, p, 1f);
		case 1:
			return new Color (q, v, p, 1f);
		case 2:
			return new Color (p, v, t, 1f);
		case 3:
			return new Color (p, q, v, 1f);
		case 4:
			return new Color (t, p, v, 1f);
		default:
			return new Color (v, p, q, 1f);
		}
	}
}
