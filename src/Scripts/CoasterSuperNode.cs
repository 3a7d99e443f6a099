using UnityEngine;

/// <summary>
/// An editable control node of a coaster track in the builder: it sits on the Dreamteck Node that moves the spline
/// point pointIndex, and says how far a move reaches (InfluenceType.None moves this point only, Wide also pulls
/// the neighbouring points part of the way).
/// </summary>
public class CoasterSuperNode : MonoBehaviour
{
    public enum InfluenceType
    {
        None = 0,
        Wide = 1,
    }

    public const float WIDE_INFLUENCE_RATIO = 0.5f;

    public int pointIndex;
    public InfluenceType influenceType = InfluenceType.None;

    public InfluenceType ToggleInfluenceType()
    {
        influenceType = influenceType == InfluenceType.None ? InfluenceType.Wide : InfluenceType.None;
        return influenceType;
    }
}
