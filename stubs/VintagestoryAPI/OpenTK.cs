// Stand-in for OpenTK.Mathematics: the two vector types the mod uses, with the members it calls.
namespace OpenTK.Mathematics;

public struct Vector2(float x, float y)
{
    public float X = x;
    public float Y = y;
    public static readonly Vector2 Zero = new(0, 0);
}

public struct Vector4(float x, float y, float z, float w)
{
    public float X = x;
    public float Y = y;
    public float Z = z;
    public float W = w;
    public Vector4(float value) : this(value, value, value, value) { }
    public static readonly Vector4 Zero = new(0);
}
