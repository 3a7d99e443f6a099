using System;

/// <summary>
/// A position or a size on the park's grid, in tiles.
/// </summary>
[Serializable]
public class Point
{
	public int x;
	public int y;

	// For the serializers, which build a Point before filling its fields.
	private Point() : this(0, 0)
	{
	}

	public Point(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public static Point zero
	{
		get { return new Point(0, 0); }
	}

	public static Point operator +(Point one, Point two)
	{
		return new Point(one.x + two.x, one.y + two.y);
	}
}
