using UnityEngine;


public static class VectorExt
{
	// OX/OY replace one component; XY/XZ/YZ keep two; X/Y/Z insert the named axis, so
	// p.XZ().Y(0) is (p.x, 0, p.z).

	public static Vector2 OX(this Vector2 v, float x)
	{
		return new Vector2(x, v.y);
	}

	public static Vector2 OY(this Vector2 v, float y)
	{
		return new Vector2(v.x, y);
	}

	public static Vector2 XY(this Vector3 v)
	{
		return new Vector2(v.x, v.y);
	}

	public static Vector2 XZ(this Vector3 v)
	{
		return new Vector2(v.x, v.z);
	}

	public static Vector2 YZ(this Vector3 v)
	{
		return new Vector2(v.y, v.z);
	}

	public static Vector3 X(this Vector2 v, float x)
	{
		return new Vector3(x, v.x, v.y);
	}

	public static Vector3 Y(this Vector2 v, float y)
	{
		return new Vector3(v.x, y, v.y);
	}

	public static Vector3 Z(this Vector2 v, float z)
	{
		return new Vector3(v.x, v.y, z);
	}

	/// <summary>
	/// Component-wise a / b.
	/// </summary>
	public static Vector3 Divide(Vector3 a, Vector3 b)
	{
		return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
	}
}
