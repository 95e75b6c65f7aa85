using UnityEngine;


public static class RayExt
{
	/// <summary>
	/// Where the ray's line meets the plane of points p with Dot(normal, p) == d; for example
	/// ProjectTo(Vector3.up, 0) is the hit on the ground plane.
	/// </summary>
	public static Vector3 ProjectTo(this Ray ray, Vector3 normal, float d)
	{
		float t = (d - Vector3.Dot(normal, ray.origin)) / Vector3.Dot(normal, ray.direction);
		return ray.origin + ray.direction * t;
	}

	/// <summary>
	/// Where the ray's line meets the plane through planePoint with the given normal.
	/// </summary>
	public static Vector3 ProjectTo(this Ray ray, Vector3 normal, Vector3 planePoint)
	{
		return ProjectTo(ray, normal, Vector3.Dot(normal, planePoint));
	}

	/// <summary>
	/// The point on the ray's line closest to point.
	/// </summary>
	public static Vector3 ProjectTo(this Ray ray, Vector3 point)
	{
		return ray.origin + ray.direction * Vector3.Dot(point - ray.origin, ray.direction);
	}

	public static float DistanceSqrTo(this Ray ray, Vector3 point)
	{
		return (ProjectTo(ray, point) - point).sqrMagnitude;
	}

	public static Vector3 AtDistance(Ray ray, float distance)
	{
		return ray.origin + ray.direction * distance;
	}
}
