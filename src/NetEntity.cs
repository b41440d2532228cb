/*
 * Carries a LocalPlayer flag per object; Start does nothing.
 */
using UnityEngine;

public class NetEntity : MonoBehaviour
{
    public bool LocalPlayer;

    private void Start()
    {
    }
}
