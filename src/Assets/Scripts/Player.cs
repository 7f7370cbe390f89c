/*
 * Player version of CharacterController, driven by a touch-style drag joystick. A press records
 * the anchor and starts dragging, and FixedUpdate turns the character toward the drag direction,
 * with screen x mapped to world x and screen y to world z. It also tracks kills and streaks, fills
 * a progress bar toward the next level and spawns floating score text on the GameUI canvas. The
 * ghost model shows while mowed (outside battle mode) and hides on respawn.
 */
using UnityEngine;
using UnityEngine.UI;

public class Player : CharacterController
{
    public int Kills { get; set; }

    public int NumConsecutiveKills { get; set; }

    [SerializeField]
    private GameObject floatyScore = null;
    [SerializeField]
    private GameObject floatyScoreSmall = null;

    [SerializeField]
    private Transform floatyScorePosition = null;
    [SerializeField]
    private MeshRenderer floatyScoreArea = null;

    [SerializeField]
    private GameObject ghostModel = null;

    [SerializeField]
    private Image progressFill = null;

    Vector3 initialJoystickPosition;

    [SerializeField]
    private int levelToStopShowingGrassScore;

    private float killTimeStamp;

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            initialJoystickPosition = Input.mousePosition;
            MouseDown();
        }
        else if (Input.GetMouseButtonUp(0))
        {
            MouseUp();
        }
        base.Update();

        // A streak ends once maxTimeBetweenKills seconds of real time pass without a kill.
        if (Time.realtimeSinceStartup - killTimeStamp >= Singleton.Get<Game>().maxTimeBetweenKills)
        {
            NumConsecutiveKills = 0;
        }
    }

    protected override void FixedUpdate()
    {
        if (isDragging && Input.mousePosition != initialJoystickPosition)
        {
            Vector3 joystickInputDirection = (Input.mousePosition - initialJoystickPosition).normalized;
            Vector3 desiredMove = new Vector3(joystickInputDirection.x, 0f, joystickInputDirection.y);
            Vector3 targetPos = transform.position + desiredMove;
            Quaternion characterRotation = Quaternion.LookRotation(targetPos - transform.position, transform.up);
            characterRotation.x = 0f; // keep nice straight lines
            characterRotation.z = 0f;
            // Turns a tenth of the frame time toward the target each step, so the heading eases
            // toward the drag direction.
            rb.MoveRotation(Quaternion.Slerp(transform.rotation, characterRotation, Time.deltaTime * 10f));
        }
        base.FixedUpdate();
    }

    public void MouseDown()
    {
        isDragging = true;
    }

    public void MouseUp()
    {
        isDragging = false;
    }

    public override void AddScore(int score)
    {
        base.AddScore(score);
        OnShowScoreFloatyText(score);

        // update progress bar
        int scoreForLastLevel = CurrentLevel > 1 ? Singleton.Get<Game>().GetScoreToNextLevel(CurrentLevel - 1) : 0;
        progressFill.fillAmount = (float)(Score - scoreForLastLevel) / (Singleton.Get<Game>().GetScoreToNextLevel(CurrentLevel) - scoreForLastLevel);
    }

    public void OnShowScoreFloatyText(int score)
    {
        GameObject floatyPrefab;
        Vector3 floatyPosition;
        // A score of 1 uses the small floaty at a random spot in floatyScoreArea, and larger
        // scores use the big floaty at the fixed marker.
        if (score == 1)
        {
            // don't show floatyscore for level / 1 anymore
            if (CurrentLevel >= levelToStopShowingGrassScore)
            {
                return;
            }

            // bounds of garden
            Bounds bounds = floatyScoreArea.bounds;
            // bounds of text bubble
            float halfWidth = 0f;
            float halfHeight = 0f;
            // With both half sizes at 0 these keep the area's own edges, and each check falls back
            // to the raw edge when the margin would cross the other side.
            float minX = (bounds.min.x + halfWidth) <= bounds.max.x ? (bounds.min.x + halfWidth) : bounds.min.x;
            float maxX = (bounds.max.x - halfWidth) >= bounds.min.x ? (bounds.max.x - halfWidth) : bounds.max.x;
            float minY = (bounds.min.y + halfHeight) <= bounds.max.y ? (bounds.min.y + halfHeight) : bounds.min.y;
            float maxY = (bounds.max.y - halfHeight) >= bounds.min.y ? (bounds.max.y - halfHeight) : bounds.max.y;

            float randomX = Random.Range(minX, maxX);
            float randomY = Random.Range(minY, maxY);
            float posZ = floatyScorePosition.position.z;

            floatyPosition = new Vector3(randomX, randomY, posZ);
            floatyPrefab = floatyScoreSmall;
        }
        else
        {
            floatyPosition = floatyScorePosition.position;
            floatyPrefab = floatyScore;
        }

        // The world position becomes a screen point for the UI, and both prefabs take the small
        // prefab's rotation.
        GameObject floaty = GameObject.Instantiate(floatyPrefab, Camera.main.WorldToScreenPoint(floatyPosition), floatyScoreSmall.transform.rotation);

        floaty.GetComponent<TMPro.TextMeshProUGUI>().text = string.Format("+{0}", score);

        // add it as a child of the scene UI
        floaty.transform.SetParent(Singleton.Get<GameUI>().transform, true);
        floaty.transform.localScale = Vector3.one;
    }

    public override void OnMowed()
    {
        base.OnMowed();

        if (Singleton.Get<Game>().GameModeSelected != EGameMode.BATTLE)
        {
            ghostModel.SetActive(true);
        }
    }

    public override void OnRespawned()
    {
        base.OnRespawned();

        ghostModel.SetActive(false);
    }

    public override void LevelUp()
    {
        base.LevelUp();
        Debug.Log("Levelled up to level: " + CurrentLevel);

        // At the level cap, with the cap enabled, the whole progress bar is hidden.
        if (CurrentLevel == Singleton.Get<Game>().maxCharacterLevel && Singleton.Get<Game>().UseCharacterLevelCap)
        {
            progressFill.transform.parent.gameObject.SetActive(false);
        }
    }

    protected override void OnCharacterMowed(Collider collider)
    {
        base.OnCharacterMowed(collider);
        ++Kills;
        ++NumConsecutiveKills;
        killTimeStamp = Time.realtimeSinceStartup;

        // Kill text shows for the very first kill and for any streak of two or more. Example: a
        // lone kill after a streak has lapsed, with 3 kills in total, shows nothing.
        if ((NumConsecutiveKills == 1 && Kills == 1) || NumConsecutiveKills > 1)
        {
            Singleton.Get<GameUI>().ShowNumberKillsText(NumConsecutiveKills, Kills == 1, collider.GetComponentInChildren<CharacterController>());
        }
    }
}
