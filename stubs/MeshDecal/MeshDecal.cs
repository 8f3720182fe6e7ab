// Stand-in for the decal asset's MeshDecal component: holds its target mesh and material; projects nothing.
using UnityEngine;

public class MeshDecal : MonoBehaviour
{
    public Transform targetMesh;
    public Material material;
}
