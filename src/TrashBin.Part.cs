using UnityEngine;

namespace ReppoTrashBin
{
    public partial class TrashBin
    {
        // One cube of the bin. The first call of a group makes the material in its colour and keeps it in
        // mat; later calls reuse it. A part that is not solid (the rim) has no collider.
        private Material Part(string name, Vector3 localPos, Vector3 size, ref Material mat, Color color, bool solid)
        {
            var g = GameObject.CreatePrimitive(PrimitiveType.Cube);
            g.name = name;
            g.transform.SetParent(transform, false);
            g.transform.localPosition = localPos;
            g.transform.localScale = size;
            if (mat == null) mat = new Material(Shader.Find("Standard")) { color = color };
            g.GetComponent<MeshRenderer>().sharedMaterial = mat;
            if (!solid) Destroy(g.GetComponent<Collider>());
            return mat;
        }
    }
}
