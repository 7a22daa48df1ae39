using System;
using UnityEngine;

/// <summary>
/// A tile location on the grid. The float constructors round to the nearest tile, as
/// TileOccupant does.
/// </summary>
[Serializable]
public struct Point2D : IEquatable<Point2D>
{
    public int x;
    public int y;

    public Point2D(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public Point2D(float x, float y) : this((int)Mathf.Round(x), (int)Mathf.Round(y))
    {
    }

    public Point2D(Vector3 position) : this(position.x, position.y)
    {
    }

    /// <summary>
    /// The distance from the origin.
    /// </summary>
    public float Magnitude => (float)Math.Sqrt(x * x + y * y);

    public static bool operator ==(Point2D a, Point2D b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(Point2D a, Point2D b)
    {
        return !(a == b);
    }

    public static Point2D operator -(Point2D a, Point2D b)
    {
        return new Point2D(a.x - b.x, a.y - b.y);
    }

    public bool Equals(Point2D other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        return obj is Point2D other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(x, y);
    }

    public override string ToString()
    {
        return $"({x}, {y})";
    }
}
