// Stand-in for BezierSolution (BezierSpline, BezierPoint): a chain of cubic Bezier segments through child points,
// drawn into the object's LineRenderer.
using System.Collections.Generic;
using UnityEngine;

namespace BezierSolution
{
	/// <summary>One point of a spline: its transform is the point; the control points are offsets from it.</summary>
	public class BezierPoint : MonoBehaviour
	{
		public Vector3 precedingControlPointOffset;
		public Vector3 followingControlPointOffset;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Vector3 localPosition { get { return transform.localPosition; } set { transform.localPosition = value; } }
		public Vector3 precedingControlPointPosition { get { return position + precedingControlPointOffset; } }
		public Vector3 followingControlPointPosition { get { return position + followingControlPointOffset; } }
	}

	public class BezierSpline : MonoBehaviour
	{
		const int StepsPerSegment = 12;

		/// <summary>Colour the editor would draw the spline in; kept only.</summary>
		public Color gizmoColor = Color.white;
		List<BezierPoint> m_points = new List<BezierPoint>();

		public int Count { get { return m_points.Count; } }
		public BezierPoint this[int index] { get { return m_points[index]; } }

		/// <summary>Makes the spline hold pointCount points (children "Point0".."PointN"), control points on the points.</summary>
		public void Initialize(int pointCount)
		{
			while (m_points.Count > pointCount)
			{
				Destroy(m_points[m_points.Count - 1].gameObject);
				m_points.RemoveAt(m_points.Count - 1);
			}
			while (m_points.Count < pointCount)
			{
				GameObject go = new GameObject("Point" + m_points.Count);
				go.transform.SetParent(transform, false);
				m_points.Add(go.AddComponent<BezierPoint>());
			}
			foreach (BezierPoint p in m_points)
				p.precedingControlPointOffset = p.followingControlPointOffset = Vector3.zero;
		}

		/// <summary>Point at t in [0, 1] over the whole spline, each segment taking an equal share of t.</summary>
		public Vector3 GetPoint(float t)
		{
			if (m_points.Count == 0) return transform.position;
			if (m_points.Count == 1) return m_points[0].position;
			int segments = m_points.Count - 1;
			float s = Mathf.Clamp01(t) * segments;
			int i = Mathf.Min((int)s, segments - 1);
			float u = s - i, v = 1 - u;
			BezierPoint a = m_points[i], b = m_points[i + 1];
			return a.position * (v * v * v) + a.followingControlPointPosition * (3 * v * v * u)
				+ b.precedingControlPointPosition * (3 * v * u * u) + b.position * (u * u * u);
		}

		/// <summary>Sets control points for a smooth curve through the points (Catmull-Rom tangents).</summary>
		public void AutoConstructSpline()
		{
			for (int i = 0; i < m_points.Count; i++)
			{
				Vector3 prev = m_points[Mathf.Max(i - 1, 0)].position;
				Vector3 next = m_points[Mathf.Min(i + 1, m_points.Count - 1)].position;
				Vector3 tangent = (next - prev) / 6f;
				m_points[i].followingControlPointOffset = tangent;
				m_points[i].precedingControlPointOffset = -tangent;
			}
		}

		/// <summary>Samples the spline into the LineRenderer on this object (added if missing);
		/// smooth first auto-constructs the control points, otherwise they are kept as they are.</summary>
		public void DrawSplineWithLineRenderer(bool smooth)
		{
			if (smooth) AutoConstructSpline();
			LineRenderer line = GetComponent<LineRenderer>();
			if (line == null) line = gameObject.AddComponent<LineRenderer>();
			int n = m_points.Count < 2 ? m_points.Count : (m_points.Count - 1) * StepsPerSegment + 1;
			line.positionCount = n;
			for (int i = 0; i < n; i++)
				line.SetPosition(i, GetPoint(n == 1 ? 0 : (float)i / (n - 1)));
		}
	}
}
