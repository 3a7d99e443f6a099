/*
 * Rescales the object every frame, relative to the scale it had at Start, by 1 plus the ratio of
 * the ParkCamera's current zoom distance to its minimum zoom distance.
 */
using UnityEngine;

public class ChangeScaleWithCameraZoom : MonoBehaviour
{
	const float STARTING_SCALE = 1.0f;

	ParkCamera parkCamera;
	Vector3 initialScale;

	public ChangeScaleWithCameraZoom()
	{
		parkCamera = null;
		initialScale = Vector3.zero;
	}

	public void Start()
	{
		// If no ParkCamera exists when Start runs, Update does nothing for the rest of the
		// object's life.
		parkCamera = FindObjectOfType<ParkCamera>();

		initialScale = transform.localScale;
	}

	void Update()
	{
		if(parkCamera == null)
		{
			return;
		}

		// Scale tiles as the user zooms in to make them big enough.
		var scaleFactor = STARTING_SCALE + Mathf.Abs( parkCamera.CurrentZoomDistance / parkCamera.ZoomMinDistance );

		transform.localScale = scaleFactor * initialScale;
	}
}
