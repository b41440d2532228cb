/*
 * Each frame copies Target's world rotation onto this object when Target is set.
 */
using UnityEngine;

public class RotationFixer : MonoBehaviour
{
	public Transform Target;
	
	void Update()
	{
        if (null != Target)
        {
            transform.eulerAngles = Target.eulerAngles;
        }
	}
}
