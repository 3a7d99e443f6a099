/*
 * Event data for a thought a peep expresses about the park or one of its entities, such as not
 * being able to ride something or deciding to leave. NodeUseRide builds one when a peep cannot use
 * its destination and passes it to the actor's ExpressIdea.
 */
using System;
using Evrivik.RCTM.GeneratedEnums;

namespace Assets.Scripts.AI.Peeps.Events
{
    public class PeepThoughtEventArgs : EventArgs
    {
        /// <summary>
        /// The values fall into groups: leaving the park for a given reason or mood, reaching a
        /// critical need or a mood level, being unable to ride, feedback on prices, favourites and
        /// decorations, and coverage of info booths, mechanics and janitors.
        /// </summary>
        public enum ThoughtType
        {

            DecidedToLeaveParkLowFun,
            DecidedToLeaveParkLowHygiene,
            DecidedToLeaveParkLowFood,
            DecidedToLeaveParkEuphoric,
            DecidedToLeaveParkVeryHappy,
            DecidedToLeaveParkSlightlyHappy,
            DecidedToLeaveParkNeutral,
            ReachedCriticalConditionFun,
            ReachedCriticalConditionHygiene,
            ReachedCriticalConditionFood,
            ReachedEuphoric,
            ReachedVeryHappy,
            ReachedSlightlyHappy,
            ReachedNeutral,
            CannotRideFullRide,
            CannotRideNotConnected,
            CannotRideBroken,
            CannotRideTooExpensive,
            FoundGoodDeal,
            DecorationFeedback,
            FavoriteRideFeedback,
            FavoriteFoodFeedback,
            ParkEntranceVeryCheap,
            ParkEntranceVeryExpensive,
            InfoBoothCoverageTrigger,
            InfoBoothCoverageLow,
            InfoBoothCoverageHigh,
            MechanicBoothCoverageTrigger,
            MechanicBoothCoverageLow,
            MechanicBoothCoverageHigh,
            JanitorCoverageTrigger,
            JanitorCoverageLow,
            JanitorCoverageHigh,
            JanitorDirtyTrigger,
            /// <summary>
            /// None means there is nothing to express: NodeUseRide keeps this value when the
            /// destination is only closed, and then raises no event.
            /// </summary>
            None
        }

        public PeepThoughtEventArgs()
        {
        }

        public ThoughtType type
        {
            get;
            set;
        }

        /// <summary>
        /// The entity the thought is about; NodeUseRide sets it to the actor's destination entity.
        /// </summary>
        public ParkEntity parkEntityThoughtAbout
        {
            get;
            set;
        }

    }
}
