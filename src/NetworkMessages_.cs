using System;
using RtmMessages_;
using UnityEngine;

public delegate void BoolStringMessageParameterHandler(bool reliable, string senderId, Message message);

public delegate void MessageIncomeHandler(bool isReliable, string senderId, Message message);

[Serializable]
public struct RecordData
{
    public float Time;
    public float PositionX;
    public float PositionY;
    public float PositionZ;
    /// <summary>
    /// Rotation is kept as four quaternion components, W first, not as Euler angles.
    /// </summary>
    public float RotationW;
    public float RotationX;
    public float RotationY;
    public float RotationZ;
}
