using UnityEngine;

/// <summary>
/// A flat block the size of some park tiles, shown under a selected peep.
/// </summary>
public class world_tile : MonoBehaviour
{
    public float height;
    public int size;

    public void makeTile(float height, int size)
    {
        this.height = height;
        this.size = size;
        transform.localScale = new Vector3(size * ParkConstants.PARK_TILE_SIZE, height, size * ParkConstants.PARK_TILE_SIZE);
    }
}
