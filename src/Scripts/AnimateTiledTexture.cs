using UnityEngine;

/// <summary>
/// Plays a sprite-sheet texture on the renderer it sits on (the night lights of a park entity): the texture is cut
/// into columns x rows tiles and the shown tile advances framesPerSecond times a second while updating.
/// </summary>
public class AnimateTiledTexture : MonoBehaviour
{
    private const string MAIN_TEXTURE = "_MainTex";

    [SerializeField] int columns = 2;
    [SerializeField] int rows = 2;
    [SerializeField] float framesPerSecond = 10f;

    private bool isUpdating = false;
    private float elapsed = 0f;
    private int frameIndex = 0;
    private Renderer tiledRenderer;

    public bool IsUpdatingTiling
    {
        get { return isUpdating; }
    }

    public int FrameIndex
    {
        get { return frameIndex; }
    }

    /// <summary>The offset of the shown tile in the texture (0..1 on both axes, rows counted from the top).</summary>
    public Vector2 CurrentOffset
    {
        get
        {
            // Columns or rows below 1 are treated as 1, which avoids dividing by zero.
            int safeColumns = Mathf.Max(1, columns);
            int safeRows = Mathf.Max(1, rows);
            int column = frameIndex % safeColumns;
            int row = frameIndex / safeColumns;
            // Example with 2x2 tiles: frame 0 gives (0, 0.5), the top-left tile. Frame 3 gives
            // (0.5, 0), the bottom-right tile.
            return new Vector2((float)column / safeColumns, 1f - (float)(row + 1) / safeRows);
        }
    }

    public void StartUpdatingTiling()
    {
        if (tiledRenderer == null)
        {
            tiledRenderer = GetComponent<Renderer>();
        }
        if (tiledRenderer != null && tiledRenderer.material != null)
        {
            // Accessing Renderer.material gives this renderer its own material copy. The scale is
            // set once here to one tile, and Update only moves the offset.
            tiledRenderer.material.SetTextureScale(MAIN_TEXTURE, new Vector2(1f / Mathf.Max(1, columns), 1f / Mathf.Max(1, rows)));
        }
        isUpdating = true;
    }

    public void StopUpdatingTiling()
    {
        isUpdating = false;
        // Resets the frame counter only. The material keeps the last offset and scale it was
        // given.
        elapsed = 0f;
        frameIndex = 0;
    }

    void Update()
    {
        // A framesPerSecond of 0 or less freezes the animation.
        if (!isUpdating || framesPerSecond <= 0f)
        {
            return;
        }
        elapsed += Time.deltaTime;
        float frameDuration = 1f / framesPerSecond;
        // Catches up several frames after a long frame. Example: at 10 fps a 0.25 s frame advances
        // 2 tiles and carries 0.05 s over.
        while (elapsed >= frameDuration)
        {
            elapsed -= frameDuration;
            frameIndex = (frameIndex + 1) % Mathf.Max(1, columns * rows);
        }
        // tiledRenderer is looked up only in StartUpdatingTiling, so before that call the offset
        // is never applied.
        if (tiledRenderer != null && tiledRenderer.material != null)
        {
            tiledRenderer.material.SetTextureOffset(MAIN_TEXTURE, CurrentOffset);
        }
    }
}
