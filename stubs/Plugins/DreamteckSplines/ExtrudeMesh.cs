// Stand-in for Dreamteck Splines (Dreamteck.Splines): the component that extrudes the track mesh along a spline (draws nothing here).
using UnityEngine;

namespace Dreamteck.Splines
{
    public class ExtrudeMesh : MonoBehaviour
    {
    }
}
