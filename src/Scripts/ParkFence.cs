/*
 * Keeps a fence's shown flag mirrored onto its GameObject's active state; Start hides the fence
 * unless presence was turned on earlier.
 */
using UnityEngine;

public class ParkFence : MonoBehaviour {

    private bool isOn;

    public bool IsOn()
    {
        return isOn;
    }

	private void Start ()
    {
        gameObject.SetActive(isOn);
	}	

    public void TogglePresence()
    {
        isOn = !isOn;

        gameObject.SetActive(isOn);
    }

    public void SetPresence(bool presence)
    {
        isOn = presence;

        gameObject.SetActive(presence);
    }

    public void Dispose()
    {
        Destroy(gameObject);
    }
}
