/*
 * Blends an Image and/or Text colour back and forth between color1 and color2, with speed scaling
 * how fast PingPong sweeps the 0–1 blend. Disabling restores color1.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorSwapper : MonoBehaviour {

	public Image image;
	public Text text;

	public Color color1;
	public Color color2;
	public float speed;

	void Start() {
		// Components are looked up only when neither was assigned in the inspector.
		if (!image && !text) {
			image = GetComponent<Image>();
			text = GetComponent<Text>();
		}
	}

	void Update() {
		if (image) {
			image.color = Color.Lerp(color1, color2,  Mathf.PingPong(speed * Time.time, 1));
		}
		if (text) {
			text.color = Color.Lerp(color1, color2,  Mathf.PingPong(speed * Time.time, 1));
		}
	}
	
	void OnDisable() {
		if (image) {
			image.color = color1;
		}
		if (text) {
			text.color = color1;
		}
	}
}
