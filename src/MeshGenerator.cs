/*
 * Builds a colored surface mesh from a two-argument function sampled on a square grid over the
 * same domain on both axes. GenerateMesh samples (gridSize+1)² values row by row and stores their
 * raw range in MinZ and MaxZ. That range then normalizes each value into a vertex height along
 * world Y and into a color from red at the minimum to blue at the maximum. Values, vertices and
 * colors all share one row-major order, and the triangle indices depend on it.
 */
using UnityEngine;

public class MeshGenerator
{
    public float MinZ { get;     private set; }
    public float MaxZ { get;     private set; }
    public Mesh GenerateMesh(
    System.Func<float, float, float> func,
    int gridSize,
    float domainMin, float domainMax,
    float horizontalScale, float verticalScale,
    float alpha)
    {
        // 1) 원시 Z 값 + 최솟/최댓값 계산
        float[] zVals = SampleFunction(func, gridSize, domainMin, domainMax,
                                    out float rawMinZ, out float rawMaxZ);

        // 2) 외부에 저장
        MinZ = rawMinZ;
        MaxZ = rawMaxZ;

        // 3) 버텍스 만들기 (Y 성분도 여기서 [0..1]로 정규화)
        Vector3[] verts = BuildVertices(
            zVals, gridSize, domainMin, domainMax,
            horizontalScale, verticalScale,
            rawMinZ, rawMaxZ
        );

        // 4) 컬러 만들기
        Color[] colors = BuildColors(zVals.Length, zVals, rawMinZ, rawMaxZ, alpha);

        // 5) 삼각분할
        int[] tris = BuildTriangles(gridSize);

        // 6) 메쉬 조합 + 노멀 계산
        return CreateMesh(verts, tris, colors);
    }

    private float[] SampleFunction(
        System.Func<float, float, float> func,
        int gridSize, float domainMin, float domainMax,
        out float minZ, out float maxZ)
    {
        float[] zVals = new float[(gridSize + 1) * (gridSize + 1)];
        // gridSize steps span the domain: gridSize 4 over [-2, 2] gives an interval of 1 and
        // samples at -2, -1, 0, 1, 2 on each axis.
        float interval = (domainMax - domainMin) / gridSize;
        // Starting at the float extremes lets the first sample set both bounds.
        minZ = float.MaxValue;
        maxZ = float.MinValue;
        int idx = 0;

        for (int i = 0; i <= gridSize; i++)
        {
            float y = domainMin + i * interval;
            for (int j = 0; j <= gridSize; j++)
            {
                float x = domainMin + j * interval;
                float val = func(x, y);
                zVals[idx++] = val;
                if (val < minZ) minZ = val;
                if (val > maxZ) maxZ = val;
            }
        }
        return zVals;
    }

    private Vector3[] BuildVertices(
        float[] zVals, int gridSize,
        float domainMin, float domainMax,
        float hScale, float vScale,
        float rawMinZ, float rawMaxZ   // raw min/max
    )
    {
        Vector3[] verts = new Vector3[zVals.Length];

        // 여기서는 “함수 전체 범위(rawMinZ~rawMaxZ)”를
        // [0..1]로 매핑합니다.
        float invDomainSize = 1f / (domainMax - domainMin);
        // With rawMinZ 0 and rawMaxZ 10, a sample of 5 maps to about 0.5, and the maximum maps to
        // just under 1.
        float denZ = (rawMaxZ - rawMinZ) + 1e-6f;
        // ↑ 분모를 0으로 방지(모두 같은 값일 때)

        int idx = 0;
        for (int i = 0; i <= gridSize; i++)
        {
            float y = domainMin + i * ((domainMax - domainMin) / gridSize);
            // Subtracting 0.5 centers the grid on the origin, so both horizontal coordinates run
            // from -0.5 to 0.5 times hScale.
            float normalizedY = (y - domainMin) * invDomainSize - 0.5f;

            for (int j = 0; j <= gridSize; j++)
            {
                float x = domainMin + j * ((domainMax - domainMin) / gridSize);
                float normalizedX = (x - domainMin) * invDomainSize - 0.5f;

                // zVals[idx] - rawMinZ
                // → 함수 전체 최솟값을 0으로 옮김
                // → (그 값 / rawMaxZ - rawMinZ) 으로 0~1 범위로 정규화
                float rawZ = zVals[idx];
                float normalizedZ = (rawZ - rawMinZ) / denZ;

                // The sampled y becomes world Z and the function value becomes world Y, which
                // gives an upright height field.
                verts[idx++] = new Vector3(
                    normalizedX * hScale,
                    normalizedZ * vScale,   // Y 성분은 vScale * normalizedZ
                    normalizedY * hScale
                );
            }
        }

        return verts;
    }

    private Color[] BuildColors(
        int count, float[] zVals,
        float rawMinZ, float rawMaxZ,
        float alpha)
    {
        Color[] colors = new Color[count];
        // normalizedZ = (rawZ - rawMinZ) / (rawMaxZ - rawMinZ)  와 동일
        float invRange = 1f / ((rawMaxZ - rawMinZ) + 1e-6f);

        for (int k = 0; k < count; k++)
        {
            // rawZ를 가져온 뒤 [0..1]으로 정규화
            float normalizedZ = (zVals[k] - rawMinZ) * invRange;
            // Color.Lerp clamps its factor, so every color stays between red and blue.
            Color c = Color.Lerp(Color.red, Color.blue, normalizedZ);
            c.a = alpha;
            colors[k] = c;
        }

        return colors;
    }

    private int[] BuildTriangles(int gridSize)
    {
        int[] tris = new int[gridSize * gridSize * 6];
        int t = 0, stride = gridSize + 1;

        for (int i = 0; i < gridSize; i++)
        {
            for (int j = 0; j < gridSize; j++)
            {
                // v0 is a cell's first corner and adding stride reaches the next row: with
                // gridSize 2 (stride 3), cell (0,0) gives triangles 0-3-1 and 1-3-4.
                int v0 = i * stride + j;
                tris[t++] = v0;
                tris[t++] = v0 + stride;
                tris[t++] = v0 + 1;
                tris[t++] = v0 + 1;
                tris[t++] = v0 + stride;
                tris[t++] = v0 + stride + 1;
            }
        }
        return tris;
    }

    private Mesh CreateMesh(Vector3[] vertices, int[] triangles, Color[] colors)
    {
        // Vertices are assigned before triangles so the indices can be checked against them. With
        // the default 16-bit index format, the (gridSize+1)² vertices must stay within 65535,
        // which means gridSize can be at most 254.
        Mesh mesh = new Mesh
        {
            vertices = vertices,
            triangles = triangles,
            colors = colors
        };
        // Normals come from the triangles, so they follow the scaled vertex positions.
        mesh.RecalculateNormals();
        return mesh;
    }
}
