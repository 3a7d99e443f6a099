/*
 * Shows a connector only while at least one registered fence is on. UpdatePresence must be called
 * after fences change, since nothing here reacts on its own.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParkFenceConnector : MonoBehaviour {

    private List<ParkFence> parkFences;

    protected void Awake()
    {
        parkFences = new List<ParkFence>();
    }

    public void AddParkFence(ParkFence parkFence)
    {
        if (parkFences.Contains(parkFence))
        {
            return;
        }

        parkFences.Add(parkFence);
    }

    public void UpdatePresence()
    {
        // Stops at the first fence that is on. With no fences registered, the connector is hidden.
        for (int i = 0; i < parkFences.Count; i++)
        {
            if (parkFences[i].IsOn())
            {
                gameObject.SetActive(true);
                return;
            }
        }

        gameObject.SetActive(false);
    }

    public void Dispose()
    {
        Destroy(gameObject);
        parkFences = null;
    }
}
