/*
 * Holds one specialty piece's spline data as parallel per-point arrays, filled from a JSON text
 * resource, and rebuilds SplinePoint arrays from them. Load reads the resource at
 * SpecialtyPiecesContainer.PiecesPath plus the given name into a fresh instance. GetSplinePoints
 * then builds a new array on each call, so callers can offset or rotate the result without
 * changing the stored arrays.
 */
using Dreamteck.Splines;
using Evrivik.RCTM.Coaster.Types;
using System;
using UnityEngine;

/// <summary>
/// Contains the points and information about the procedural piece that we use
/// </summary>
[Serializable]
public class SpecialtyPiecePoints
{
    public S_Vector3[] points_position;
    public S_Vector3[] points_tanget;
    public S_Vector3[] points_tangent2;
    public S_Vector3[] points_normal;
    public S_Color[] points_color;
    public float[] points_size;
    public SplinePoint.Type[] points_type;
    public bool isClosed;
    public string filename;
    public string name;
    public string description;
    public Spline.Type type;

    private static string path;

    public SpecialtyPiecePoints()
    {
    }


    /// <summary>
    /// Gets the points of the pre-made specialty in game and assign the rotations and translations
    /// </summary>
    /// <returns></returns>
    public SplinePoint[] GetSplinePoints(bool inverted = false)
    {
        // An absent or empty position array yields null rather than an empty array, and callers
        // must check for that.
        if (this.points_position == null || this.points_position.Length == 0)
        {
            return null;
        }

        SplinePoint[] points = new SplinePoint[this.points_position.Length];
        for (int i = 0; i < this.points_position.Length; ++i)
        {
            // When inverted, source point i goes to the mirrored slot, so the order reverses: with
            // 4 points, source 0 lands at index 3 and source 3 at index 0. The point data itself
            // is copied unchanged.
            int pIndex = inverted ? (points.Length -1 - i) : i;

            // Every parallel array is read at index i, so each must hold at least as many entries
            // as points_position.
            points[pIndex].type = this.points_type[i];
            points[pIndex].position = this.points_position[i].vector;
            points[pIndex].tangent = this.points_tanget[i].vector;
            points[pIndex].tangent2 = this.points_tangent2[i].vector;
            points[pIndex].normal = this.points_normal[i].vector;
            points[pIndex].color = this.points_color[i].color;
            points[pIndex].size = this.points_size[i];
        }

        return points;
    }

    public static bool Load(string name, ref SpecialtyPiecePoints points)
    {
		TextAsset jsonFile = Resources.Load<TextAsset>(SpecialtyPiecesContainer.PiecesPath + name);
		if (jsonFile == null)
		{
			// A missing resource returns false and leaves the ref argument as it was.
			return false;
		}
		// A new instance replaces whatever the ref argument held, and fields the JSON lacks keep
		// their defaults.
		points = new SpecialtyPiecePoints();
		JsonUtility.FromJsonOverwrite(jsonFile.text, points);

		return true;
	}
}
