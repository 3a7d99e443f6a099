using UnityEngine;
using UnityEngine.UI;

public class ScaleFeedback : MonoBehaviour {

	public Image image;

	private Vector3 iconPos;
	public  float speed;

	public float scale;

	// Use this for initialization
	public void Start () {
		iconPos = image.transform.localPosition;
	}

	// Update is called once per frame
	public void Update () {

		image.transform.localPosition = iconPos;
		// The scale swings between scale and 1, and one sweep takes 1/speed seconds.
		image.transform.localScale = Vector3.Lerp (scale*Vector3.one,Vector3.one,Mathf.PingPong(speed * Time.time,1.0f));
	}
}
