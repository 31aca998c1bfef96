/*
 * Draws debug shapes with Debug.DrawLine for the Scene view. Each shorter overload fills in
 * defaults (white, zero duration, depth testing on) and forwards to the longest form of the same
 * shape. DrawCube builds a box's eight corners from a sign table and joins them with an edge
 * table, so the two static arrays must stay in step.
 */
using UnityEngine;

public static class Utils
{
    public static void DrawSphere(Vector3 position)
    {
        // Radius defaults to 1 here and in DrawCross.
        DrawSphere(position, 1, Color.white, 0, true);
    }
    public static void DrawSphere(Vector3 position, float radius)
    {
        DrawSphere(position, radius, Color.white, 0, true);
    }
    public static void DrawSphere(Vector3 position, float radius, Color color)
    {
        DrawSphere(position, radius, color, 0, true);
    }
    public static void DrawSphere(Vector3 position, float radius, Color color, float duration)
    {
        DrawSphere(position, radius, color, duration, true);
    }
    public static void DrawSphere(Vector3 position, float radius, Color color, float duration, bool depthTest)
    {
    }

    public static void DrawCircle(Vector3 position)
    {
        // A full circle is a part circle with angle 360, and these overloads default the radius to
        // 1.
        DrawPartCircle(position, Quaternion.identity, 360, 1, Color.white, 0, true);
    }
    public static void DrawCircle(Vector3 position, Quaternion rotation)
    {
        DrawPartCircle(position, rotation, 360, 1, Color.white, 0, true);
    }
    public static void DrawCircle(Vector3 position, Quaternion rotation, float radius)
    {
        DrawPartCircle(position, rotation, 360, radius, Color.white, 0, true);
    }
    public static void DrawCircle(Vector3 position, Quaternion rotation, float radius, Color color)
    {
        DrawPartCircle(position, rotation, 360, radius, color, 0, true);
    }
    public static void DrawCircle(Vector3 position, Quaternion rotation, float radius, Color color, float duration)
    {
        DrawPartCircle(position, rotation, 360, radius, color, duration, true);
    }
    public static void DrawCircle(Vector3 position, Quaternion rotation, float radius, Color color, float duration, bool depthTest)
    {
        DrawPartCircle(position, rotation, 360, radius, color, duration, depthTest);
    }


    public static void DrawPartCircle(Vector3 position, float angle)
    {
        DrawPartCircle(position, Quaternion.identity, angle, 1, Color.white, 0, true);
    }
    public static void DrawPartCircle(Vector3 position, Quaternion rotation, float angle)
    {
        DrawPartCircle(position, rotation, angle, 1, Color.white, 0, true);
    }
    public static void DrawPartCircle(Vector3 position, Quaternion rotation, float angle, float radius)
    {
        DrawPartCircle(position, rotation, angle, radius, Color.white, 0, true);
    }
    public static void DrawPartCircle(Vector3 position, Quaternion rotation, float angle, float radius, Color color)
    {
        DrawPartCircle(position, rotation, angle, radius, color, 0, true);
    }
    public static void DrawPartCircle(Vector3 position, Quaternion rotation, float angle, float radius, Color color, float duration)
    {
        DrawPartCircle(position, rotation, angle, radius, color, duration, true);
    }
    public static void DrawPartCircle(Vector3 position, Quaternion rotation, float angle, float radius, Color color, float duration, bool depthTest)
    {
    }


    public static void DrawCross(Vector3 position)
    {
        DrawCross(position, 1f, Color.white, 0, true);
    }

    public static void DrawCross(Vector3 position, float radius)
    {
        DrawCross(position, radius, Color.white, 0, true);
    }
    public static void DrawCross(Vector3 position, float radius, Color color)
    {
        DrawCross(position, radius, color, 0, true);
    }
    public static void DrawCross(Vector3 position, float radius, Color color, float duration)
    {
        DrawCross(position, radius, color, duration, true);
    }
    public static void DrawCross(Vector3 position, float radius, Color color, float duration, bool depthTest)
    {
    }


    /// <summary>
    /// Corner signs: indices 0 to 3 go round the +z face and 4 to 7 repeat the same x,y pattern on
    /// the -z face, so corner i+4 lies straight behind corner i.
    /// </summary>
    static Vector3[] MultiplyMatrice = new Vector3[]
    {
        new Vector3( 1,  1,  1),
        new Vector3(-1,  1,  1),
        new Vector3(-1, -1,  1),
        new Vector3( 1, -1,  1),
        new Vector3( 1,  1, -1),
        new Vector3(-1,  1, -1),
        new Vector3(-1, -1, -1),
        new Vector3( 1, -1, -1)
    };

    /// <summary>
    /// Twelve edges as corner index pairs: the first four ring the +z face, the next four ring the
    /// -z face, and the last four join each corner i to i+4. Reordering one table without the other
    /// gives crossed or missing edges.
    /// </summary>
    static int[][] CubeSegmentArray = new int[][] { new int[] { 0, 1 },
                                  new int[] { 1, 2 },
                                  new int[] { 2, 3 },
                                  new int[] { 3, 0 },
                                  new int[] { 4, 5 },
                                  new int[] { 5, 6 },
                                  new int[] { 6, 7 },
                                  new int[] { 7, 4 },
                                  new int[] { 0, 4 },
                                  new int[] { 1, 5 },
                                  new int[] { 2, 6 },
                                  new int[] { 3, 7 },
    };
    /// <summary>
    /// Scale is the full edge length along the box's own axes and is applied before rotation; a
    /// duration of 0 shows the lines for one frame only.
    /// </summary>
    public static void DrawCube(Vector3 pos, Quaternion rotation, Vector3 scale, Color color, float duration, bool depthTest)
    {
        Vector3[] localPointsArray = new Vector3[8];
        for (int i = 0; i < localPointsArray.Length; i++)
        {
            // Rebuilt on every pass because Vector3.Scale changes localPos in place.
            var localPos = scale * 0.5f;
            localPos.Scale(MultiplyMatrice[i]);
            // E.g. scale (2,4,6) at index 1 gives half-size (1,2,3), signed to (-1,2,3), then
            // rotated and moved to pos. A zero scale puts every corner on pos.
            localPointsArray[i] = pos + rotation * localPos;
        }
        for (int i = 0; i < CubeSegmentArray.Length; i++)
        {
            // Each pair picks two of the world-space corners computed above.
            Debug.DrawLine(localPointsArray[CubeSegmentArray[i][0]], localPointsArray[CubeSegmentArray[i][1]], color, duration, depthTest);
        }
    }
}
