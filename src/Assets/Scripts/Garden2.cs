/*
 * Tracks mown grass on a garden as a grid of cells and leaves a trail mesh where a character
 * passes. Start sizes the grid from the trail prefab's renderer size divided by
 * Game.cellSizeForTrailSize and from the garden's renderer bounds. SetGrassCut spawns a trail
 * piece at the character's trail location, then marks the covered cells, tells Game once for each
 * cell that was still uncut, and hands the character the PickUps overlapping it.
 * GetTotalMowableGrass gives the grid's cell count. Start must run before SetGrassCut.
 */
using System.Collections.Generic;
using UnityEngine;

public class Garden2 : MonoBehaviour
{
    [SerializeField]
    private GameObject trailPrefab = null;
    [SerializeField]
    private Transform trailContainer = null;

    /// <summary>
    /// Zero marks uncut grass and 1 marks cut.
    /// </summary>
    private int[,] cutGrassMap;

    private float cellWidth;
    private float cellHeight;

    private int mapWidth;
    private int mapHeight;

    private Vector3 gardenSize;
    private Vector3 initialTrailSize;
    private Vector3 initialTrailScale;

    private void Start()
    {
        initialTrailSize = trailPrefab.GetComponent<Renderer>().bounds.size;
        gardenSize = gameObject.GetComponent<Renderer>().bounds.size;

        // Example: a trail 2 units wide with cellSizeForTrailSize 4 gives 0.5-unit cells, so a
        // 20-unit garden holds 40 columns.
        cellWidth = initialTrailSize.x / Singleton.Get<Game>().cellSizeForTrailSize;
        cellHeight = initialTrailSize.z / Singleton.Get<Game>().cellSizeForTrailSize;

        mapWidth = (int)Mathf.Floor(gardenSize.x / cellWidth);
        mapHeight = (int)Mathf.Floor(gardenSize.z / cellHeight);

        cutGrassMap = new int[mapWidth, mapHeight];
    }

    public void SetGrassCut(CharacterController character)
    {
        Transform characterTransform = character.trailLocation;
        GameObject trail = GameObject.Instantiate(trailPrefab);
        // Holds the spawned prefab's position before parenting, whose y is restored below.
        Vector3 trailPosition = trail.transform.position;
        // Parenting without keeping world position places the trail at the trail location using
        // the prefab's local offset.
        trail.transform.SetParent(characterTransform, false);
        // Moving it to the container keeps its world position, so the trail stays put when the
        // character moves on.
        trail.transform.SetParent(trailContainer);
        trail.transform.rotation = Quaternion.identity;
        Vector3 worldPosition = trail.transform.position;
        worldPosition.y = trailPosition.y;
        trail.transform.position = worldPosition;

        SetGrassCutMap(character, characterTransform.position, trail.GetComponent<Renderer>().bounds.size);
    }

    private void SetGrassCutMap(CharacterController character, Vector3 worldPosition, Vector3 trailSize)
    {
        // The garden's lower corner is found by taking half the bounds size from the transform
        // position.
        float initialX = transform.position.x - gardenSize.x / 2f;
        float initialZ = transform.position.z - gardenSize.z / 2f;

        int xPos = (int)Mathf.Floor((worldPosition.x - initialX) / cellWidth);
        int yPos = (int)Mathf.Floor((worldPosition.z - initialZ) / cellHeight);

        // Trail footprint in whole cells, rounded down.
        int width = (int)Mathf.Floor(trailSize.x / cellWidth);
        int height = (int)Mathf.Floor(trailSize.z / cellHeight);

        // Columns are centred on the character, and integer halving drops the odd cell. The loops
        // below use exclusive upper bounds, so maxX equal to mapWidth stays in range.
        int minX = Mathf.Max(xPos - width / 2, 0);
        int maxX = Mathf.Min(xPos + width / 2, mapWidth);

        float dotProduct = Vector3.Dot(character.transform.forward, transform.forward);

        int minZ, maxZ;
        // The strip covers height rows on one side of the character's row, chosen by whether the
        // character faces along or against the garden's forward.
        if (dotProduct >= 0)
        {
            minZ = Mathf.Max(yPos - height, 0);
            maxZ = Mathf.Min(yPos, mapHeight);
        }
        else
        {
            minZ = Mathf.Max(yPos, 0);
            maxZ = Mathf.Min(yPos + height, mapHeight);
        }

        for (int x = minX; x < maxX; x++)
        {
            for (int y = minZ; y < maxZ; y++)
            {
                // Only uncut cells notify Game, so each cell adds to the grass count once.
                if (cutGrassMap[x, y] == 0)
                {
                    Singleton.Get<Game>().OnGrassCut(character);
                }
                cutGrassMap[x, y] = 1;
            }
        }

        // Pickups are looked for around the character's own position, using the trail's size as
        // the box.
        character.OnPickUpsCollected(GetPickUpsInCutGrass(character.transform.position, trailSize));
    }

    private List<PickUp> GetPickUpsInCutGrass(Vector3 position, Vector3 size)
    {
        List<PickUp> list = new List<PickUp>();

        // The box takes half extents and has no rotation, so it stays aligned to the world axes
        // whatever the character's heading.
        Collider[] cols = Physics.OverlapBox(position, new Vector3(size.x / 2.0f, size.y / 2.0f, size.z / 2.0f));
        foreach (Collider col in cols)
        {
            if (col.gameObject.GetComponent<PickUp>())
            {
                list.Add(col.gameObject.GetComponent<PickUp>());
            }
        }

        return list;
    }

    public int GetTotalMowableGrass()
    {
        return mapWidth * mapHeight;
    }
}
