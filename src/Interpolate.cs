/*
 * Fills a caller-sized array with points along a straight line or a smooth cubic B-spline through
 * four control points. Spline pads the ends and slides a four-point window along the padded list,
 * and OptimizedBSpline samples each window; its results are copied in order into result.
 */
using UnityEngine;

public static class Interpolate
{
    /// <summary>
    /// Spaces the points evenly with t = i/(Length-1), so the first point is from and the last is
    /// to, with z set to 0. Example: length 3 gives t = 0, 0.5, 1.
    /// </summary>
    public static void Linear(Vector2 from, Vector2 to, ref Vector3[] result)
    {
        for (int i = 0; i < result.Length; i++)
            result[i] = Vector3.Lerp(from, to, (float)i / (result.Length - 1));
    }

    public static void Spline(Vector2 v1, Vector2 v2, Vector2 v3, Vector2 v4, int divisions, ref Vector3[] result)
    {
        Vector2[] vertices;
		// Repeating each end point three times makes the curve start at v1 and approach v4, since
		// a window of three equal points evaluates to that point.
		vertices = new Vector2[]{v1, v1, v1, v2, v3, v4, v4, v4};

        int resultIndex = 0;
        // The 8 vertices give 5 segments, so result must hold 5 * divisions points.
        for (int i = 0; i < vertices.Length-3; i++)
        {
			Vector2[] b = OptimizedBSpline(vertices[i], vertices[i + 1], vertices[i + 2], vertices[i + 3], divisions);
            for (int j = 0; j < b.Length; j++)
            {
                result[resultIndex++] = b[j];
            }
        }
    }

    private static Vector2[] BSpline(Vector2 v1, Vector2 v2, Vector2 v3, Vector2 v4, int divisions)
    {
        // Power-form coefficients of the uniform cubic B-spline; a[3] is the value at t = 0, and
        // the loop evaluates the cubic by Horner's rule.
        Vector2[] a = new Vector2[] 
		{
            (-v1 + 3 * v2 - 3 * v3 + v4) / 6,
            (3 * v1 - 6 * v2 + 3 * v3) / 6,
            (-3 * v1 + 3 * v3) / 6,
            (v1 + 4 * v2 + v3) / 6
        };

        Vector2[] points = new Vector2[divisions];
        points[0] = a[3];

        for (int i = 1; i < points.Length; i++)
        {
            float t = (float)i / (float)divisions;
            points[i] = (a[2] + t * (a[1] + t * a[0])) * t + a[3];
        }

        return points;
    }

    /// <summary>
    /// Computes the same curve as BSpline, using separate x and y float arrays instead of Vector2
    /// arithmetic.
    /// </summary>
    private static Vector2[] OptimizedBSpline(Vector2 v1, Vector2 v2, Vector2 v3, Vector2 v4, int divisions)
    {
        float[] a = new float[] 
		{
            (-v1.x + 3 * v2.x - 3 * v3.x + v4.x) / 6,
            (3 * v1.x - 6 * v2.x + 3 * v3.x) / 6,
            (-3 * v1.x + 3 * v3.x) / 6,
            (v1.x + 4 * v2.x + v3.x) / 6
        };

        float[] b = new float[]
        {
            (-v1.y + 3 * v2.y - 3 * v3.y + v4.y) / 6,
            (3 * v1.y - 6 * v2.y + 3 * v3.y) / 6,
            (-3 * v1.y + 3 * v3.y) / 6,
            (v1.y + 4 * v2.y + v3.y) / 6
        };

        Vector2[] points = new Vector2[divisions];
        points[0].x = a[3];
        points[0].y = b[3];

        for (int i = 1; i < points.Length; i++)
        {
            // t never reaches 1, so a window's end point is left to the start of the next window.
            // Example: divisions 4 gives t = 0, 0.25, 0.5, 0.75.
            float t = (float)i / (float)divisions;
            points[i].x = (a[2] + t * (a[1] + t * a[0])) * t + a[3];
            points[i].y = (b[2] + t * (b[1] + t * b[0])) * t + b[3];
        }

        return points;
    }
}
