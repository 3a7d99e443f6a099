/*
 * One peep need stored as a percentage, together with the card types of entities that can satisfy
 * it.
 */
using Evrivik.RCTM.GeneratedEnums;

namespace Evrivik.RCTM.AI.Peeps
{
    public class Need
    {
        /// <summary>
        /// Needs.ClampNeed keeps a stored value between these two bounds, from -1 to 100.
        /// </summary>
        public static readonly float Max_Need_Value = 100f;
        public static readonly float Min_Need_Value = -1f;

        protected float percentage;

        public float Percentage
        {
            get
            {
                return percentage;
            }
            // The setter does not clamp, so any range checking is up to the caller, as Needs does
            // after each change.
            set
            {
                percentage = value;
            }
        }

        protected CardTypeEnum[] relatedEntityTypes;

        public CardTypeEnum[] RelatedEntityTypes
        {
            get
            {
                return relatedEntityTypes;
            }
        }

        public Need(CardTypeEnum[] relatedEntityTypes)
        {
            this.relatedEntityTypes = relatedEntityTypes;
            // Every need starts full, at 100.
            percentage = Max_Need_Value;
        }
    }
}
