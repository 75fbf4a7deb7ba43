// Stand-in for Unity's Camera (a perspective camera turning screen points into rays), Ray, Physics.RaycastAll and box
// colliders: a plain ray/box hit test over the active colliders of the loaded scenes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct Ray
	{
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 GetPoint(float distance) { return origin + direction * distance; }
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public float distance { get; internal set; }
		public Vector3 point { get; internal set; }
	}

	public sealed class Camera : Behaviour
	{
		[SerializeField] float m_FieldOfView = 60f;
		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); } }

		public Ray ScreenPointToRay(Vector3 pos)
		{
			float aspect = Screen.height == 0 ? 1f : (float)Screen.width / Screen.height;
			float h = (float)Math.Tan(fieldOfView * Math.PI / 360.0);
			var dir = new Vector3((2f * pos.x / Screen.width - 1f) * h * aspect, (2f * pos.y / Screen.height - 1f) * h, 1f);
			return new Ray(transform.position, transform.rotation * dir);
		}

		/// <summary>The inverse of ScreenPointToRay, for the Host's touches.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			float aspect = Screen.height == 0 ? 1f : (float)Screen.width / Screen.height;
			float h = (float)Math.Tan(fieldOfView * Math.PI / 360.0);
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			if (local.z <= 0f) return new Vector3(-1f, -1f, local.z);
			return new Vector3((local.x / (local.z * h * aspect) + 1f) * 0.5f * Screen.width, (local.y / (local.z * h) + 1f) * 0.5f * Screen.height, local.z);
		}
	}

	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		internal virtual bool Hit(Ray ray, out float distance) { distance = 0f; return false; }
	}

	public sealed class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_Center;
		[SerializeField] Vector3 m_Size = Vector3.one;
		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }

		// The ray taken into the box's own space (rotation and scale), then the slab test on its axis-aligned box; the
		// ray's parameter stays the world distance, as the mapping is affine.
		internal override bool Hit(Ray ray, out float distance)
		{
			distance = 0f;
			Vector3 o = transform.InverseTransformPoint(ray.origin), d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
			Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(ds[i]) < 1e-9f)
				{
					if (os[i] < mins[i] || os[i] > maxs[i]) return false;
					continue;
				}
				float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
				near = Math.Max(near, Math.Min(t1, t2));
				far = Math.Min(far, Math.Max(t1, t2));
			}
			if (near > far || far < 0f) return false;
			distance = Math.Max(near, 0f);
			return true;
		}
	}

	public static class Physics
	{
		public static RaycastHit[] RaycastAll(Ray ray)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (c.enabled && c.Hit(ray, out float distance))
					hits.Add(new RaycastHit { collider = c, distance = distance, point = ray.GetPoint(distance) });
			return hits.OrderBy(h => h.distance).ToArray();
		}
	}
}
