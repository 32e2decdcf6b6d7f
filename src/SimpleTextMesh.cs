/*
 * Builds a flat mesh with one textured quad per character and assigns it to this object's
 * MeshFilter. The mesh is rebuilt on enable and whenever text is set to a different value. Lines
 * split on '\n' are stacked downward from a top edge placed at half the block height, and each
 * line is centred horizontally on the object's origin. Each character's low byte picks its cell in
 * the font grid. The component owns the mesh and destroys it with itself.
 */
using UnityEngine;

/// <summary>
/// World-space text: one quad per character, centred, built into this object's MeshFilter. The
/// material's texture is a 16 by 16 grid of character cells in character-code order, top row first.
/// </summary>
public class SimpleTextMesh : MonoBehaviour
{
    private const int FontGridSize = 16;
    private const float FontCellSize = 1.0f / FontGridSize;

    [SerializeField]
    private string textValue = "";

    public float characterSize = 0.1f;
    public float lineSpacing = 1.0f;

    private Mesh textMesh;

    public string text
    {
        get { return textValue; }
        set
        {
            if (value != textValue)
            {
                textValue = value;
                BuildMesh();
            }
        }
    }

    void OnEnable()
    {
        BuildMesh();
    }

    void OnDestroy()
    {
        if (textMesh)
        {
            Destroy(textMesh);
        }
    }

    private void BuildMesh()
    {
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        if (!meshFilter)
        {
            return;
        }

        if (!textMesh)
        {
            textMesh = new Mesh();
            textMesh.name = "SimpleTextMesh";
        }

        // Null text counts as empty; an empty string gives one empty line and a mesh with no
        // quads.
        string[] lines = (textValue ?? "").Split('\n');

        int numCharacters = 0;
        for (int l = 0; l < lines.Length; ++l)
        {
            numCharacters += lines[l].Length;
        }

        Vector3[] vertices = new Vector3[numCharacters * 4];
        Vector2[] uvs = new Vector2[numCharacters * 4];
        int[] triangles = new int[numCharacters * 6];

        float lineHeight = characterSize * lineSpacing;
        // Example: two lines with characterSize 0.1 and lineSpacing 1 give top 0.1. The lines
        // start at y 0.1 and 0.0, so the quads span 0.1 down to -0.1.
        float top = lines.Length * lineHeight * 0.5f;
        int c = 0;

        for (int l = 0; l < lines.Length; ++l)
        {
            string line = lines[l];
            // A four-character line at size 0.1 starts at -0.2 and ends at 0.2.
            float left = -line.Length * characterSize * 0.5f;
            float y = top - l * lineHeight;

            for (int i = 0; i < line.Length; ++i, ++c)
            {
                float x = left + i * characterSize;
                int v = c * 4;

                vertices[v]     = new Vector3(x, y - characterSize, 0.0f);
                vertices[v + 1] = new Vector3(x, y, 0.0f);
                vertices[v + 2] = new Vector3(x + characterSize, y, 0.0f);
                vertices[v + 3] = new Vector3(x + characterSize, y - characterSize, 0.0f);

                // Masking to 8 bits keeps every code within the 256 cells. For example, 'A' (65)
                // is column 1 of row 4 from the top, so u is 0.0625 and uvTop is 0.75.
                int code = line[i] & 0xFF;
                float u = (code % FontGridSize) * FontCellSize;
                float uvTop = 1.0f - (code / FontGridSize) * FontCellSize;

                uvs[v]     = new Vector2(u, uvTop - FontCellSize);
                uvs[v + 1] = new Vector2(u, uvTop);
                uvs[v + 2] = new Vector2(u + FontCellSize, uvTop);
                uvs[v + 3] = new Vector2(u + FontCellSize, uvTop - FontCellSize);

                int t = c * 6;
                triangles[t]     = v;
                triangles[t + 1] = v + 1;
                triangles[t + 2] = v + 2;
                triangles[t + 3] = v;
                triangles[t + 4] = v + 2;
                triangles[t + 5] = v + 3;
            }
        }

        // Clearing first stops the old triangle indices from pointing past a shorter new vertex
        // array.
        textMesh.Clear();
        textMesh.vertices = vertices;
        textMesh.uv = uvs;
        textMesh.triangles = triangles;
        textMesh.RecalculateBounds();

        meshFilter.sharedMesh = textMesh;
    }
}
