/*
 * Holds a Vectrosity line with a distance, two anchors and a control point.
 */
using UnityEngine;
using Vectrosity;

public struct CurveDrawingHelper
{
    public float Dist;
    public VectorLine Curve;
    public Vector3 AnchorStart;
    public Vector3 AnchorStop;
    public Vector3 Control;
}
