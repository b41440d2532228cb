/*
 * Merges the meshes of every MeshFilter under this object into one new mesh on its own MeshFilter,
 * and hides the source objects.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class MeshCombiner : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        // GetComponentsInChildren includes this object's own filter, so the loop also deactivates
        // this object, which is why it is reactivated at the end.
        var meshFilters = GetComponentsInChildren<MeshFilter>();
        var combine = new List<CombineInstance>();
        for (var i = 0; i < meshFilters.Length; i++)
        {
            if (meshFilters[i].sharedMesh)
            {
                var ci = new CombineInstance();
                ci.mesh = meshFilters[i].sharedMesh;
                // Local TRS is used, so placement is relative to each filter's parent; it matches
                // this object's space only for direct children.
                ci.transform = Matrix4x4.TRS(meshFilters[i].transform.localPosition,
                    meshFilters[i].transform.localRotation,
                    meshFilters[i].transform.localScale);
                combine.Add(ci);
            }
            meshFilters[i].gameObject.SetActive(false);
        }

        transform.GetComponent<MeshFilter>().mesh = new Mesh();
        transform.GetComponent<MeshFilter>().mesh.CombineMeshes(combine.ToArray());
        transform.gameObject.SetActive(true);
    }
}
