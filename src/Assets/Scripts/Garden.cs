/*
 * Paints the first two splat layers of the Terrain on the same GameObject and converts world
 * positions into that terrain's alphamap grid. Start caches the Terrain and resets the whole
 * alphamap to full weight on layer 0 and none on layer 1. OnDestroy repeats that reset, so painted
 * cells are cleared when the component goes away. SetGrassCut maps a world point into alphamap
 * cells and writes an 8x8 block fully weighted to layer 1. The Terrain is only fetched in Start,
 * so SetGrassCut relies on Start having run first.
 */
using UnityEngine;

public class Garden : MonoBehaviour
{
    private Terrain terrain;
    private float[,] cutGrassMap;

    void Start()
    {
        terrain = GetComponent<Terrain>();
        // Sized to the alphamap resolution, so one entry lines up with one alphamap sample.
        cutGrassMap = new float[terrain.terrainData.alphamapWidth, terrain.terrainData.alphamapHeight];
        for (int x = 0; x < cutGrassMap.GetLength(0); x++)
        {
            for (int y = 0; y < cutGrassMap.GetLength(1); y++)
            {
                cutGrassMap[x, y] = 0;
            }
        }
        ResetTerrainAlphaMap();
    }

    void OnDestroy()
    {
        ResetTerrainAlphaMap();
    }

    private void ResetTerrainAlphaMap()
    {
        // Only layers 0 and 1 are written and every other layer keeps its value, so the terrain
        // needs at least two splat layers or the indexing below goes out of range.
        float[,,] alphaMap = terrain.terrainData.GetAlphamaps(0, 0, terrain.terrainData.alphamapWidth, terrain.terrainData.alphamapHeight);
        for (int x = 0; x < alphaMap.GetLength(0); x++)
        {
            for (int y = 0; y < alphaMap.GetLength(1); y++)
            {
                alphaMap[x, y, 0] = 1;
                alphaMap[x, y, 1] = 0;
            }
        }
        terrain.terrainData.SetAlphamaps(0, 0, alphaMap);
    }

    public void SetGrassCut(Vector3 worldPosition, Vector3 right, Vector3 size)
    {
        // The result is already floored to whole cells, so the int casts below drop nothing.
        Vector2 pos = GetPositionInTerrain(worldPosition);

        int minimumX = (int)(pos.x);
        int maximumX = (int)(pos.x);
        int minimumY = (int)(pos.y);
        int maximumY = (int)(pos.y);

        // A point whose cell lies off the alphamap is ignored without any change to the terrain.
        if (minimumX < 0 || minimumY < 0 ||
            maximumX >= terrain.terrainData.alphamapWidth || maximumY >= terrain.terrainData.alphamapHeight)
        {
            return;
        }

        // The block starts four cells before the hit cell and is clamped so all 8 cells stay on
        // the map, e.g. width 512: cell 2 gives 0 and cell 510 gives 506 clamped to 504. This
        // needs an alphamap at least 8 samples wide and high.
        int blockX = Mathf.Clamp(minimumX - 4, 0, terrain.terrainData.alphamapWidth - 8);
        int blockY = Mathf.Clamp(minimumY - 4, 0, terrain.terrainData.alphamapHeight - 8);
        float[,,] alphaMap = terrain.terrainData.GetAlphamaps(blockX, blockY, 8, 8);

        // Every one of the 64 samples gets weight 0 on layer 0 and 1 on layer 1, matching the two
        // layers the reset writes.
        float[,,] alphaValues = new float[8, 8, 2]{
            {{0, 1},    {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}},
            {{0, 1},    {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}},
            {{0, 1},    {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}},
            {{0, 1},    {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}},
            {{0, 1},    {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}},
            {{0, 1},    {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}},
            {{0, 1},    {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}},
            {{0, 1},    {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}, {0, 1}}
        };

        terrain.terrainData.SetAlphamaps(blockX, blockY, alphaValues);
    }

    /// <summary>
    /// Takes the offset from the terrain origin on x and z, divides by the terrain size and scales
    /// to alphamap resolution, then floors. Example: terrain at origin, 100 units wide, alphamap
    /// 512: world x 25 gives 0.25 * 512 = 128. Points before the origin come out negative.
    /// </summary>
    private Vector2 GetPositionInTerrain(Vector3 worldPosition)
    {
        Vector2 result = new Vector2();

        float xTerrain = (worldPosition.x - terrain.GetPosition().x) / terrain.terrainData.size.x * terrain.terrainData.alphamapWidth;
        float yTerrain = (worldPosition.z - terrain.GetPosition().z) / terrain.terrainData.size.z * terrain.terrainData.alphamapHeight;

        int x = Mathf.FloorToInt(xTerrain);
        int y = Mathf.FloorToInt(yTerrain);

        result.x = x;
        result.y = y;

        return result;
    }

    /// <summary>
    /// Treats A and B as the ends of a line and tests whether the point lies on it, not inside a
    /// rectangle.
    /// </summary>
    private bool PointBelongsToRect(Vector2 point, Vector2 pointA, Vector2 pointB)
    {
        // Vertical and horizontal lines are tested by exact coordinate, which also keeps the
        // divisions below from dividing by zero.
        if (pointA.x == pointB.x)
        {
            return point.x == pointA.x;
        }

        if (pointA.y == pointB.y)
        {
            return point.y == pointA.y;
        }

        // Finds the line's x at the point's y and its y at the point's x, and a match on either
        // rounded-up value counts. Example: A(0,0), B(4,2), point (2,1): calcX = (1/2) * 4 = 2, so
        // the test is true.
        float calcX = ((point.y - pointA.y) / (pointB.y - pointA.y)) * (pointB.x - pointA.x) + pointA.x;
        float calcY = ((point.x - pointA.x) * (pointB.y - pointA.y)) / (pointB.x - pointA.x) + pointA.y;
        Debug.LogWarning("Calculated x: " + calcX + " expected: " + point.x);
        Debug.LogWarning("Calculated y: " + calcY + " expected: " + point.y);


        return (Mathf.CeilToInt(calcX) == point.x || Mathf.CeilToInt(calcY) == point.y);
    }
}
