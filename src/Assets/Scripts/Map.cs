/*
 * Holds the scene's map data: the map mesh, spawn point groups, inner and outer area renderers and
 * colours for trails and grass effects. Start logs how many PickUps exist per level and then fades
 * in the game UI. Other code asks it for map bounds, the area nearest a position, the count of
 * mowable things, including each Garden2's grass cells if requested, and the spawn points in one
 * group.
 */
using System.Collections.Generic;
using UnityEngine;

public class Map : MonoBehaviour
{
    [SerializeField]
    private MeshRenderer mapMesh = null;

    [SerializeField]
    private List<GameObject> spawnLocations = null;

    [SerializeField]
    private List<Renderer> innerAreas = null;

    [SerializeField]
    private List<Renderer> outerAreas = null;

    [SerializeField]
    public Color trailColour;

    [SerializeField]
    public Color grassCutFXColour;

    private void Start()
    {
        PickUp[] pickUpsInScene = GameObject.FindObjectsOfType<PickUp>();

        // DEBUG LOGS
        string objectsLog = ("Total number of mowable objects: " + pickUpsInScene.Length + "\n");
        // One counter per level from 1 to maxCharacterLevel. A PickUp whose level is outside that
        // range throws here, since level 1 maps to index 0.
        List<int> numObjectsPerLevel = new List<int>();
        for (int i = 0; i < Singleton.Get<Game>().maxCharacterLevel; i++)
        {
            numObjectsPerLevel.Add(0);
        }
        foreach (PickUp pickUp in pickUpsInScene)
        {
            numObjectsPerLevel[pickUp.level - 1]++;
        }
        for (int i = 0; i < numObjectsPerLevel.Count; i++)
        {
            objectsLog += ("Number of objects level " + (i + 1) + ": " + numObjectsPerLevel[i] + "\n");
        }
        Debug.Log(objectsLog);
        // END DEBUG LOGS
        Singleton.Get<GameUI>().FadeIn();
    }

    public Bounds GetMapBounds()
    {
        return mapMesh.bounds;
    }

    /// <summary>
    /// The first area whose bounds contain the position is returned at once. Otherwise the nearest
    /// one wins, measured to the renderer's transform position rather than its bounds and only
    /// under 1,000,000 units. With no candidate the result is a default Bounds of zero size at the
    /// origin.
    /// </summary>
    private Bounds GetClosestAreaBounds(Vector3 position, List<Renderer> areas)
    {
        float distance = 1000000f;
        Renderer closestRenderer = null;
        foreach (Renderer renderer in areas)
        {
            if (renderer.bounds.Contains(position))
            {
                return renderer.bounds;
            }

            float dist = Vector3.Distance(position, renderer.transform.position);
            if (dist < distance)
            {
                distance = dist;
                closestRenderer = renderer;
            }
        }
        return closestRenderer != null ? closestRenderer.bounds : new Bounds();
    }

    public Bounds GetClosestInnerAreaBounds(Vector3 position)
    {
        return GetClosestAreaBounds(position, innerAreas);
    }

    public Bounds GetClosestOuterAreaBounds(Vector3 position)
    {
        return GetClosestAreaBounds(position, outerAreas);
    }

    public int GetNumberOfMowableObjects(bool includeGrass)
    {
        // Each PickUp counts as one object whatever its level.
        int numberObjects = GameObject.FindObjectsOfType<PickUp>().Length;

        if (includeGrass)
        {
            Garden2[] gardens = GameObject.FindObjectsOfType<Garden2>();
            foreach (Garden2 garden in gardens)
            {
                numberObjects += garden.GetTotalMowableGrass();
            }
        }

        return numberObjects;
    }

    /// <summary>
    /// Returns only the direct children of the chosen group, in hierarchy order. An index outside
    /// spawnLocations throws.
    /// </summary>
    public List<Transform> GetSpawnLocations(int index)
    {
        GameObject go = spawnLocations[index];

        List<Transform> children = new List<Transform>();
        foreach (Transform t in go.transform)
        {
            children.Add(t);
        }

        return children;
    }
}
