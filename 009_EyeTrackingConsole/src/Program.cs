using System.Runtime.InteropServices;

/// <summary>
/// Sequential layout keeps the nine floats in their declared order, so reordering the fields
/// changes what native code reads.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct Transformation
{
    public float m00, m10, m20;
    public float m01, m11, m21;
    public float m02, m12, m22;
    public Transformation(float magnificationFactor)
    {
        m00 = magnificationFactor;
        m01 = 1f;
        m02 = 1f;
        m10 = 1f;
        m11 = magnificationFactor;
        m12 = 1f;
        m20 = 1f;
        m21 = 1f;
        m22 = 1f;
    }
}

[StructLayout(LayoutKind.Sequential)]
internal struct POINT
{
    public int x, y;
    public POINT(int x, int y) { this.x = x; this.y = y; }
}

[StructLayout(LayoutKind.Sequential)]
internal  struct RECT
{
    public int left, top, right, bottom;

    public RECT(int left, int top, int right, int bottom)
    {
        this.left = left; this.right = right; this.top = top; this.bottom = bottom;
    }
    
    /// <summary>
    /// The rectangle is anchored at the origin, so right and bottom equal the size: RECT(800, 600)
    /// gives (0, 0, 800, 600).
    /// </summary>
    public RECT(int width, int height)
    {
        left = 0; top = 0;
        right = width; bottom = height;
    }

    public override bool Equals(object obj)
    {
        if (!(obj is RECT)) return false;
        RECT r = (RECT)obj;
        return r.left == left && r.right == right && r.top == top && r.bottom == bottom;
    }

    public override int GetHashCode()
    {
        // Equal rectangles always hash alike, but XOR ignores position, so (0, 0, 1, 1) and (1, 1,
        // 0, 0) collide.
        return left ^ top ^ right ^ bottom;
    }

    public static bool operator == (RECT r1, RECT r2)
    {
        return r1.left == r2.left && r1.right == r2.right && r1.top == r2.top && r1.bottom == r2.bottom;
    }
    public static bool operator != (RECT r1, RECT r2)
    {
        return !(r1 == r2);
    }
}
