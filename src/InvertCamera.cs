/*
 * When FlipHorizontal is set, mirrors the camera image horizontally by scaling the projection's X
 * by -1 before each cull.
 */
using UnityEngine;

public class InvertCamera : MonoBehaviour
{
    public bool FlipHorizontal;

    private Camera mCamera;

    // Use this for initialization
    void Awake()
    {
        mCamera = GetComponent<Camera>();
    }

    void OnPreCull()
    {
        mCamera.ResetWorldToCameraMatrix();
        mCamera.ResetProjectionMatrix();
        var xLocalScale = new Vector3(FlipHorizontal ? -1 : 1, 1, 1);
        mCamera.projectionMatrix = mCamera.projectionMatrix * Matrix4x4.Scale(xLocalScale);
    }

    void OnPreRender()
    {
        // Mirroring reverses triangle winding, so culling is inverted for this render and reset
        // afterwards so other cameras are unaffected.
        GL.invertCulling = FlipHorizontal;
    }

    void OnPostRender()
    {
        GL.invertCulling = false;
    }
}
