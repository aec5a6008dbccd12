/// <summary>
/// A board cell. A class, not a struct: copies are made explicitly with the copy constructor, so
/// AddPoint on a copy does not move the original.
/// </summary>
public class Point
{
    public int X;
    public int Y;

    public Point()
    {
    }

    public Point(int x, int y)
    {
        X = x;
        Y = y;
    }

    public Point(Point other)
    {
        X = other.X;
        Y = other.Y;
    }

    /// <summary>
    /// Moves this point by the other one, e.g. (3,4) plus (1,-1) gives (4,3).
    /// </summary>
    public void AddPoint(Point other)
    {
        X += other.X;
        Y += other.Y;
    }

    /// <summary>
    /// Compares the coordinates; two nulls are equal, and a null never equals a point.
    /// </summary>
    public static bool ArePointsEqual(Point a, Point b)
    {
        if (a == null || b == null)
        {
            return a == null && b == null;
        }
        return a.X == b.X && a.Y == b.Y;
    }

    public override string ToString()
    {
        return "(" + X + ", " + Y + ")";
    }
}
