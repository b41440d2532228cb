/*
 * Holds one serializable sample: a time value, a position and a four-component rotation.
 */
using System;

[Serializable]
public struct RecordData
{
    public float Time;
    public float PositionX;
    public float PositionY;
    public float PositionZ;
    public float RotationW;
    public float RotationX;
    public float RotationY;
    public float RotationZ;
}
