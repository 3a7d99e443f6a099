/*
 * Holds whether it is night and dispatches NatureEvents.DayNightTimeChanged, with no payload, on
 * every set call, including the day setting applied in Awake. Listeners must read IsNightTime
 * themselves.
 */
namespace Evrivik.RCTM
{
    using Evrivik.RCTM.Events;
    using UnityEngine;

    public class DayNightCycleController : MonoBehaviour
    {
        public bool IsNightTime { get; private set; }

        public DayNightCycleController()
        {
        }

        public void Awake()
        {
            SetDayTime();
        }

        /// <summary>
        /// Dispatches even when it was already night.
        /// </summary>
        public void SetNightTime()
        {
            IsNightTime = true;
            NotifyDayNightTimeChange();
        }

        public void SetDayTime()
        {
            IsNightTime = false;
            NotifyDayNightTimeChange();
        }

        private void NotifyDayNightTimeChange()
        {
            EventSystem.Dispatch<NatureEvents>(NatureEvents.DayNightTimeChanged, null);
        }
    }
}
