/*
 * Shows its target object only while the active seasonal name equals this component's seasonal
 * value and the player has not turned seasonal effects off. It checks once on Start, then follows
 * the enable and disable events SeasonalManager dispatches, and unregisters on destroy. With no
 * target, every call does nothing.
 */
using Evrivik.RCTM.Events;
using Evrivik.RCTM.GameState;
using System;
using UnityEngine;

public class SeasonalDesactivator : MonoBehaviour, IEventObserver
{
    public string seasonal;

    public GameObject target;

    private void Start()
    {
        EventSystem.Register(this, typeof(SeasonalEvent));

        EnableSeasonal();
    }

    private void OnDestroy()
    {
        EventSystem.Unregister(this, typeof(SeasonalEvent));
    }

    public void HandleEvent(IComparable gameEvent, object data)
    {
        if (gameEvent is SeasonalEvent)
        {
            switch ((SeasonalEvent)gameEvent)
            {
                case SeasonalEvent.DisableSeasonal:
                    DisableSeasonal();
                    break;

                case SeasonalEvent.EnableSeasonal:
                    EnableSeasonal();
                    break;
            }
        }
    }

    private void EnableSeasonal()
    {
        if (target)
        {
            // An empty seasonal name, which SeasonalManager also reports after
            // DisableSeasonalForThisSession, hides the target even when this component's seasonal
            // value is empty too.
            if (SeasonalManager.Instance.Seasonal != string.Empty && !SeasonalManager.Instance.IsSeasonalFXDisabled)
            {
                target.SetActive(SeasonalManager.Instance.Seasonal == seasonal);
            }
            else
            {
                target.SetActive(false);
            }
        }
    }

    private void DisableSeasonal()
    {
        if (target)
        {
            target.SetActive(false);
        }
    }
}
