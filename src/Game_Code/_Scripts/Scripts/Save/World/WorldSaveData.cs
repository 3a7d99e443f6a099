/*
 * Encodes the world grid as two strings with one character per cell, written row by row with i as
 * the outer index over a worldSize by worldSize grid. worldBlockInfo holds walkability and garbage
 * level. worldBlockFenceInfo holds each fence ID offset from the character '0', and
 * ConvertFenceIDCharToFenceIDInt removes that offset when reading. The data is saved as World.gd
 * and uploaded as non-private.
 */
using System.Text;
using Evrivik.RCTM.SaveManager;
using UnityEngine;

public class WorldSaveData : SaveData<World, WorldSaveData>
{
    public string worldBlockInfo = string.Empty;

    public string worldBlockFenceInfo = string.Empty;

    /// <summary>
    /// Both strings hold worldSize * worldSize characters (for example 4 * 4 = 16), so the size is
    /// needed to cut them back into rows.
    /// </summary>
    public int worldSize;

    public WorldSaveData()
    {
        AddToServerSaveSystem();
    }

    public override string SAVE_PATH
    {
        get { return "World.gd"; }
    }

    public override bool SaveToPlayfab
    {
        get { return true; }
    }

    public override bool IsPrivate
    {
        get { return false; }
    }

    //Ascii code of '0' is 48 and we want to convert that to 0, 49 to 1 and so on
    public const int asciiCodeOf0 = '0';

    /// <summary>
    /// Characters '0' to '4' stand for not walkable, walkable without garbage, and garbage levels
    /// 1, 2 and 3.
    /// </summary>
    public const char IsNotWalkableChar = '0';
    public const char IsWalkableAndHasNoGarbageChar = '1';
    public const char IsWalkableAndHasGarbageLevel1Char = '2';
    public const char IsWalkableAndHasGarbageLevel2Char = '3';
    public const char IsWalkableAndHasGarbageLevel3Char = '4';

    protected override WorldSaveData CompileSaveData(World worldToSave)
    {
        worldSize = worldToSave.WorldSize;
        StringBuilder worldBlockBuilder = new StringBuilder();
        StringBuilder worldBlockFenceIDBuilder = new StringBuilder();
        for (int i = 0; i < worldSize; i++)
        {
            for (int j = 0; j < worldSize; j++)
            {
                // Garbage levels 1 to 3 are written without checking walkability, so the walkable
                // flag is tested only at level 0. Any level outside 0 to 3 is saved as not
                // walkable.
                switch (worldToSave[i, j].GetGarbageLevel())
                {
                    case 0:
                        worldBlockBuilder.Append(worldToSave[i, j].IsWalkablePath() ? IsWalkableAndHasNoGarbageChar : IsNotWalkableChar);
                        break;
                    case 1:
                        worldBlockBuilder.Append(IsWalkableAndHasGarbageLevel1Char);
                        break;
                    case 2:
                        worldBlockBuilder.Append(IsWalkableAndHasGarbageLevel2Char);
                        break;
                    case 3:
                        worldBlockBuilder.Append(IsWalkableAndHasGarbageLevel3Char);
                        break;
                    default:
                        worldBlockBuilder.Append(IsNotWalkableChar);
                        break;
                }
                // Fence ID 0 becomes '0' and 5 becomes '5'. IDs above 9 map to characters after
                // '9', such as 10 to ':', and they still round-trip because the reverse subtracts
                // the same offset.
                char fenceIDChar = (char) (worldToSave[i, j].GetFenceID() + asciiCodeOf0);
                worldBlockFenceIDBuilder.Append(fenceIDChar);
            }
        }
        worldBlockInfo = worldBlockBuilder.ToString();
        worldBlockFenceInfo = worldBlockFenceIDBuilder.ToString();
        return this;
    }

    /// <summary>
    /// Reverses the offset used in CompileSaveData: '7' gives 7, ':' gives 10.
    /// </summary>
    public static int ConvertFenceIDCharToFenceIDInt(char fenceIDChar)
    {
        int fenceID = fenceIDChar - asciiCodeOf0;
        return fenceID;
    }
}
