// Stand-in for Curvy's splines: a polyline through the control points (the spline's child CurvySplineSegment objects), in the spline's local space.
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public enum CurvyClamping
    {
        Clamp,
        Loop,
        PingPong
    }

    public class CurvySplineSegment : MonoBehaviour
    {
        public void SetLocalPosition(Vector3 position)
        {
            transform.localPosition = position;
        }

        public void SetRotation(Quaternion rotation)
        {
            transform.rotation = rotation;
        }
    }

    // A TF of 0..1 runs over the segments, each taking an equal share; distances are measured along the straight segments.
    public class CurvySpline : MonoBehaviour
    {
        public bool Closed;

        /// <summary>
        /// Read from the children on every call, so an added or moved control point counts at once;
        /// Curvy caches its segment data and applies such changes on its next refresh, or on
        /// Refresh().
        /// </summary>
        List<Transform> ControlPoints
        {
            get
            {
                var points = new List<Transform>();
                for (int i = 0; i < transform.childCount; i++)
                {
                    if (transform.GetChild(i).GetComponent<CurvySplineSegment>() != null)
                    {
                        points.Add(transform.GetChild(i));
                    }
                }
                return points;
            }
        }

        public int Count => Segments(ControlPoints);

        public static CurvySpline Create()
        {
            return new GameObject("Curvy Spline").AddComponent<CurvySpline>();
        }

        public CurvySplineSegment Add()
        {
            var point = new GameObject("CP" + ControlPoints.Count).AddComponent<CurvySplineSegment>();
            point.transform.SetParent(transform, false);
            return point;
        }

        public Vector3 ToWorldPosition(float tf)
        {
            return transform.TransformPoint(Locate(ControlPoints, tf, out Transform a, out Transform b, out float f));
        }

        public Vector3 ToWorldPosition(Vector3 localPosition) => transform.TransformPoint(localPosition);

        public float TFToDistance(float tf, CurvyClamping clamping = CurvyClamping.Clamp)
        {
            List<Transform> points = ControlPoints;
            float s = Clamp(tf, clamping) * Segments(points), distance = 0f;
            for (int i = 0; i < s; i++)
            {
                distance += SegmentLength(points, i) * Mathf.Min(1f, s - i);
            }
            return distance;
        }

        public float MoveBy(ref float tf, ref int direction, float distance, CurvyClamping clamping = CurvyClamping.Clamp, float stepSize = 0.002f)
        {
            List<Transform> points = ControlPoints;
            int count = Segments(points);
            float length = TFToDistance(1f), d = TFToDistance(tf, clamping) + direction * distance;
            if (length <= 0f)
            {
                return tf;
            }
            if (clamping == CurvyClamping.Loop && Closed)
            {
                d = Mathf.Repeat(d, length);
            }
            else if (clamping == CurvyClamping.PingPong && (d < 0f || d > length))
            {
                d = d < 0f ? -d : 2f * length - d;
                direction = -direction;
            }
            d = Mathf.Clamp(d, 0f, length);
            int i = 0;
            for (; i < count - 1 && d > SegmentLength(points, i); i++)
            {
                d -= SegmentLength(points, i);
            }
            tf = (i + (SegmentLength(points, i) > 0f ? Mathf.Clamp01(d / SegmentLength(points, i)) : 0f)) / count;
            return tf;
        }

        public float GetNearestPointTF(Vector3 localPosition)
        {
            return GetNearestPointTF(localPosition, out Vector3 nearestPoint);
        }

        public float GetNearestPointTF(Vector3 localPosition, out Vector3 nearestPoint)
        {
            List<Transform> points = ControlPoints;
            int count = Segments(points);
            float bestTF = 0f, best = float.MaxValue;
            nearestPoint = points.Count > 0 ? points[0].localPosition : Vector3.zero;
            for (int i = 0; i < count; i++)
            {
                Vector3 a = Point(points, i), ab = Point(points, i + 1) - a;
                float f = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(localPosition - a, ab) / ab.sqrMagnitude) : 0f;
                Vector3 p = a + ab * f;
                if ((p - localPosition).sqrMagnitude < best)
                {
                    best = (p - localPosition).sqrMagnitude;
                    bestTF = (i + f) / count;
                    nearestPoint = p;
                }
            }
            return bestTF;
        }

        public Quaternion GetOrientationFast(float tf)
        {
            Locate(ControlPoints, tf, out Transform a, out Transform b, out float f);
            // Faces along the straight segment, so the forward turns at a stroke at each control
            // point, where Curvy's default Catmull-Rom curve turns smoothly through it.
            return a == null ? Quaternion.identity : Quaternion.LookRotation(b.localPosition - a.localPosition, GetOrientationUpFast(tf));
        }

        public Vector3 GetOrientationUpFast(float tf)
        {
            Locate(ControlPoints, tf, out Transform a, out Transform b, out float f);
            return a == null ? Vector3.up : Vector3.Lerp(a.localRotation * Vector3.up, b.localRotation * Vector3.up, f);
        }

        float Clamp(float tf, CurvyClamping clamping)
        {
            return clamping == CurvyClamping.Loop && Closed ? Mathf.Repeat(tf, 1f) : clamping == CurvyClamping.PingPong ? Mathf.PingPong(tf, 1f) : Mathf.Clamp01(tf);
        }

        int Segments(List<Transform> points)
        {
            return Closed ? points.Count : Mathf.Max(0, points.Count - 1);
        }

        Vector3 Point(List<Transform> points, int i)
        {
            return points[i % points.Count].localPosition;
        }

        float SegmentLength(List<Transform> points, int i)
        {
            return Vector3.Distance(Point(points, i), Point(points, i + 1));
        }

        // The local position at a TF, with the segment's two ends and the fraction along it (no ends when there is no segment).
        Vector3 Locate(List<Transform> points, float tf, out Transform a, out Transform b, out float f)
        {
            int count = Segments(points);
            a = b = null;
            f = 0f;
            if (count == 0)
            {
                return points.Count > 0 ? points[0].localPosition : Vector3.zero;
            }
            float s = Mathf.Clamp01(tf) * count;
            int i = Mathf.Min((int)s, count - 1);
            f = s - i;
            a = points[i];
            b = points[(i + 1) % points.Count];
            return Vector3.Lerp(a.localPosition, b.localPosition, f);
        }
    }
}
