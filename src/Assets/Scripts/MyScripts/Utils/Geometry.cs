/*
 * Finds where two 2D line segments cross, or returns null when they don't. PlaneIntersection
 * rejects parallel segments, then segments with non-overlapping bounding boxes, then uses
 * cross-product side tests before solving for the crossing fraction along each segment.
 */
using Vectrosity;
using UnityEngine;

public class Geometry
{
    public static Vector2? PlaneIntersection(CoordSegment segmentA, CoordSegment segmentB)
    {
        // A zero cross product of the two direction vectors means parallel, collinear or
        // zero-length segments; this also keeps the later denominator nonzero.
        if ((segmentA.To.x - segmentA.From.x) * (segmentB.To.y - segmentB.From.y) - (segmentA.To.y - segmentA.From.y) * (segmentB.To.x - segmentB.From.x) == 0)
        {
            return null;
        }

        // Bounding-box overlap check: segments whose boxes don't overlap can't meet.
        if (Mathf.Max(segmentA.From.x, segmentA.To.x) >= Mathf.Min(segmentB.From.x, segmentB.To.x)
            && Mathf.Min(segmentA.From.x, segmentA.To.x) <= Mathf.Max(segmentB.From.x, segmentB.To.x)
            && Mathf.Max(segmentA.From.y, segmentA.To.y) >= Mathf.Min(segmentB.From.y, segmentB.To.y)
            && Mathf.Min(segmentA.From.y, segmentA.To.y) <= Mathf.Max(segmentB.From.y, segmentB.To.y))
        {
            // cp1 and cp2 tell which side of A's line each endpoint of B lies on; cp3 and cp4 do
            // the same for A's endpoints against B's line.
            float cp1 = (segmentB.From.x - segmentA.From.x) * (segmentA.To.y - segmentA.From.y) - (segmentB.From.y - segmentA.From.y) * (segmentA.To.x - segmentA.From.x);
            float cp2 = (segmentB.To.x - segmentA.From.x) * (segmentA.To.y - segmentA.From.y) - (segmentB.To.y - segmentA.From.y) * (segmentA.To.x - segmentA.From.x);
            float cp3 = (segmentA.From.x - segmentB.From.x) * (segmentB.To.y - segmentB.From.y) - (segmentA.From.y - segmentB.From.y) * (segmentB.To.x - segmentB.From.x);
            float cp4 = (segmentA.To.x - segmentB.From.x) * (segmentB.To.y - segmentB.From.y) - (segmentA.To.y - segmentB.From.y) * (segmentB.To.x - segmentB.From.x);

            float sign1 = cp1 == 0 ? 0 : cp1 < 0 ? -1 : 1;
            float sign2 = cp2 == 0 ? 0 : cp2 < 0 ? -1 : 1;
            float sign3 = cp3 == 0 ? 0 : cp3 < 0 ? -1 : 1;
            float sign4 = cp4 == 0 ? 0 : cp4 < 0 ? -1 : 1;

            // A product at or below zero means the two endpoints lie on opposite sides, or one
            // lies on the line.
            float cpResult1 = sign1 * sign2;
            float cpResult2 = sign3 * sign4;

            // Requiring cp1 and cp3 to be nonzero means a crossing exactly at B.From on A's line,
            // or at A.From on B's line, returns null.
            if (cpResult1 <= 0 && cp1 != 0
                && cpResult2 <= 0 && cp3 != 0)
            {
                // Ix and Iy are fractions along A and B, not coordinates. For A (0,0)-(2,2) and B
                // (0,2)-(2,0), the denominator is -8 and both numerators are -4, so Ix = Iy = 0.5.
                float Ix_numerator = ((segmentA.From.y - segmentB.From.y) * (segmentB.To.x - segmentB.From.x) - (segmentA.From.x - segmentB.From.x)*(segmentB.To.y - segmentB.From.y));
                float Iy_numerator = ((segmentA.From.y - segmentB.From.y) * (segmentA.To.x - segmentA.From.x) - (segmentA.From.x - segmentB.From.x)* (segmentA.To.y - segmentA.From.y));
                float denominator = ((segmentA.To.x - segmentA.From.x) * (segmentB.To.y - segmentB.From.y) - (segmentA.To.y - segmentA.From.y) * (segmentB.To.x - segmentB.From.x));

                float Ix = Ix_numerator / denominator;
                float Iy = Iy_numerator / denominator;

                if (Ix >= 0 && Ix <= 1 && Iy >= 0 && Iy <= 1)
                {
                    // The point is interpolated along A, so the example gives (1,1).
                    return new Vector2(segmentA.From.x + Ix*(segmentA.To.x - segmentA.From.x), segmentA.From.y + Ix*(segmentA.To.y - segmentA.From.y));
                }
            }
        }

        // Reached when the boxes are disjoint or the side or range tests fail.
        return null;
    }
}
