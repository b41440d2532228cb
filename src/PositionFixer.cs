/*
 * Each frame, copies the chosen axes of Target's position onto this object and leaves the other
 * axes unchanged. With FixY only, own position (1, 2, 3) and target (5, 6, 7) give (1, 6, 3).
 */
using UnityEngine;

public class PositionFixer : MonoBehaviour
{
    public Transform Target;

    public bool WorkOnLateUpdate;

    // position is read either from global space or local space
    public bool WorkOnLocalPosition = true;

    public bool FixX;

    public bool FixY;

    public bool FixZ;

    void Update()
    {
        if (!WorkOnLateUpdate)
        {
            FixPosition();
        }
    }

    void LateUpdate()
    {
        // LateUpdate runs after every Update, so this sees Target's position after it has moved
        // this frame.
        if (WorkOnLateUpdate)
        {
            FixPosition();
        }
    }

    void FixPosition()
    {
        var originalPosition = transform.position;
        // Local positions are read and written for both objects, so the copied values only line up
        // when both share a parent space.
        if (WorkOnLocalPosition)
        {
            originalPosition = transform.localPosition;
        }

        var x = originalPosition.x;
        var y = originalPosition.y;
        var z = originalPosition.z;

        var targetPosition = Target.position;
        if (WorkOnLocalPosition)
        {
            targetPosition = Target.localPosition;
        }

        if (FixX)
        {
            x = targetPosition.x;
        }
        if (FixY)
        {
            y = targetPosition.y;
        }
        if (FixZ)
        {
            z = targetPosition.z;
        }

        if (WorkOnLocalPosition)
        {
            transform.localPosition = new Vector3(x, y, z);
        }
        else
        {
            transform.position = new Vector3(x, y, z);
        }
    }
}
