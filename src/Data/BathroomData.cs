/*
 * Bathroom entity with per-level capacity and hygiene arrays, read through clamped lookups that
 * report whether any value exists.
 */
using System.Linq;
using UnityEngine.UI;
using System;

[System.Serializable]
public class BathroomData : BaseParkEntityData
{
    public int[] maxCapacity;
    public int[] hygiene;

    public bool MaxCapacity(int level, out int result)
    {
        if (maxCapacity == null)
        {
            result = 0;
            return false;
        }
        if (maxCapacity.Length == 0)
        {
            result = 0;
            return false;
        }
        // Level 1 maps to index 0, levels below 1 use the first entry and levels past the end use
        // the last, e.g. level 7 with five entries reads index 4.
        int index = Math.Max(0, Math.Min(level - 1, maxCapacity.Length - 1));
        result = maxCapacity[index];
        return true;
    }
    public bool Hygiene(int level, out int result)
    {
        if (hygiene == null)
        {
            result = 0;
            return false;
        }
        if (hygiene.Length == 0)
        {
            result = 0;
            return false;
        }
        int index = Math.Max(0, Math.Min(level - 1, hygiene.Length - 1));
        result = hygiene[index];
        return true;
    }
}
