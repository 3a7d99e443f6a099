/*
 * Bounces an image upward each frame by the absolute cosine of five times the elapsed time,
 * peaking at 4.2 units, and squashes its height in step.
 */
using UnityEngine;
using UnityEngine.UI;

public class JumpingFeedback : MonoBehaviour 
{
	public Image image;
    private Vector3 iconPos;
    private Vector3 iconScl;
	
	#region MonoBehaviour
    public void Start()
    {
        iconPos = this.image.transform.localPosition;
        iconScl = this.image.transform.localScale;
    }
	public void Update()
	{
        image.transform.localPosition = iconPos + Vector3.up * Mathf.Abs(4.2f * Mathf.Cos(5f * Time.time));
        image.transform.localScale = iconScl + Vector3.up * -Mathf.Abs(0.1f * Mathf.Cos(5 * Time.time));
	}
	#endregion MonoBehaviour
}
