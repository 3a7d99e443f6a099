using UnityEngine;

/// <summary>
/// The park's ground object (Resources "Environment/ParkTiler"): lays one ParkTile under each world block.
/// </summary>
public class ParkTiler : MonoBehaviour
{
    private const string TILE_NAME_FORMAT = "ParkTile_{0}_{1}";

    public ParkTile CreateTile(WorldBlock block)
    {
        Vector2 index;
        block.GetIndex(out index);

        GameObject tileObject = new GameObject(string.Format(TILE_NAME_FORMAT, (int)index.x, (int)index.y));
        tileObject.transform.SetParent(transform, false);
        tileObject.transform.position = block.Get3DPosition();
        tileObject.transform.localScale = new Vector3(block.dimensions.x, 1f, block.dimensions.y);
        return tileObject.AddComponent<ParkTile>();
    }
}
