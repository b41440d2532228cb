/*
 * Turns Value into a Z rotation of Needle each frame, mapping the MinValue to MaxValue range onto
 * the MinAngle to MaxAngle arc. Start caches the two spans, so later changes to the limits are
 * ignored.
 */
using UnityEngine;

public class Indicator : MonoBehaviour
{
    // e.g. from 0 to max speed
    public float MinValue;

    public float MaxValue = 250f;

    public float Value;

    // if speed is 0, will indicator point to minimum? or to max?
    public bool CalculationV2;

    public Transform Needle;

    // e.g. 120gr
    public float MinAngle = -120;

    public float MaxAngle = 120;

    private float mDiff;
    private float mDiffAngle;

    private void Start()
    {
        if (CalculationV2)
        {
            mDiff = Mathf.Abs(MaxValue - MinValue);
            mDiffAngle = Mathf.Abs(MaxAngle - MinAngle);
        }
        else
        {
            mDiff = MaxValue - MinValue;
            mDiffAngle = MaxAngle - MinAngle;
        }
    }

    private void Update()
    {
        if (CalculationV2)
        {
            // The ratio is measured back from MaxValue. With the defaults, Value 250 gives 120
            // degrees and Value 0 gives 360.
            var p = (MaxValue - Value) / mDiff;
            var angle = MaxAngle + p * mDiffAngle;
            Needle.localEulerAngles = new Vector3(0, 0, angle);
        }
        else
        {
            // With the defaults, Value 125 gives r 0.5 and angle 0. The angle is negated when it
            // is applied.
            var r = (Value - MinValue) / mDiff;
            var angle = r * mDiffAngle + MinAngle;
            Needle.localEulerAngles = new Vector3(0, 0, -angle);
        }
    }
}
