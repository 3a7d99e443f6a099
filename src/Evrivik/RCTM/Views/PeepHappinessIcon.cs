using UnityEngine;
using UnityEngine.UI;
using Evrivik.RCTM.AI;

namespace Evrivik.RCTM.Views
{
    /// <summary>
    /// The mood face of the peep view: one sprite per satisfaction state (PissedOff ... Euphoric).
    /// </summary>
    public class PeepHappinessIcon : MonoBehaviour
    {
        const string PEEP_MOOD_ICONS_RESOURCE_PATH = "PeepMoods/Peep_Mood_";

        [SerializeField] Image icon = default;

        public void SetHappinessIcon(float satisfaction)
        {
            int state = SimulationParameters.GetPeepOverallSatisfactionIndex(satisfaction / 100f);
            Actor.PeepSatisfactionState satisfactionState = (Actor.PeepSatisfactionState)state;
            icon.sprite = Resources.Load<Sprite>(PEEP_MOOD_ICONS_RESOURCE_PATH + state + "_" + satisfactionState);
        }
    }
}
