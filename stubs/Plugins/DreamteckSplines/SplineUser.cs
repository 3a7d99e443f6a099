// Stand-in for Dreamteck Splines (Dreamteck.Splines): the base of the components that use a SplineComputer.
using UnityEngine;

namespace Dreamteck.Splines
{
    public class SplineUser : MonoBehaviour
    {
        public enum UpdateMethod
        {
            Update,
            FixedUpdate,
            LateUpdate
        }

        public UpdateMethod updateMethod = UpdateMethod.Update;

        public SplineComputer computer { get; set; }
    }
}
