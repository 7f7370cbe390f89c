using UnityEngine;

/// <summary>
/// The modes Game.GameModeSelected is compared against. Battle mode changes leaderboard text and
/// skips the player's ghost model.
/// </summary>
public enum EGameMode { CLASSIC, SOLO, BATTLE }

public class Scene : Singleton
{
    [SerializeField]
    public GameCamera gameCamera = null;

    [SerializeField]
    public Map map = null;

    [SerializeField]
    public GameObject enemiesContainer = null;

    [SerializeField]
    private GameObject levelUIPrefab = null;

    [SerializeField]
    private bool debugShowLevels = false;

    /// <summary>
    /// Only when debugShowLevels is set, each PickUp above level 1 gets a LevelUI label showing its
    /// level.
    /// </summary>
    public void Start()
    {
        if (!debugShowLevels)
        {
            return;
        }

        PickUp[] pickups = GameObject.FindObjectsOfType<PickUp>();
        foreach (PickUp pickup in pickups)
        {
            if (pickup.GetComponent<PickUp>().level > 1)
            {
                GameObject levelObject = GameObject.Instantiate(levelUIPrefab);
                // Parenting without keeping world position puts the label at the pickup's origin.
                // It is then raised by the pickup's rendered height plus 0.38 units so it sits
                // above the mesh.
                levelObject.transform.SetParent(pickup.transform, false);
                Vector3 pos = levelObject.transform.position;
                pos.y += pickup.GetComponent<Renderer>().bounds.size.y + 0.38f;
                levelObject.transform.position = pos;

                levelObject.GetComponent<LevelUI>().SetLevel(pickup.GetComponent<PickUp>().level);
            }
        }
    }
}
