/*
 * Drives one mower character. It moves at a speed set by game mode and level, cuts grass in
 * whichever Garden2 it is over, mows pick-ups and lower-level characters it runs into, and grows
 * in size, speed, mass and trail width on each LevelUp. Physics callbacks sort out what was hit;
 * MowPickUp and OnObjectMowed apply the level rules and spawn particle effects, and Game receives
 * the resulting pick-up and character events. Growth is eased: LevelUp only raises targets, and
 * Update lerps toward them. Subclasses hook in through the virtual methods, and
 * OnCollisionWithNotMowableObject is empty here.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Singleton;

public class CharacterController : MonoBehaviour
{
    /// <summary>
    /// Maps a level ceiling to an effect prefab; GetFXPrefabByLevel takes the first entry whose
    /// maxLevel is at or above the level, so entries are expected in ascending maxLevel order.
    /// </summary>
    [Serializable]
    public struct FXPrefabPerLevel
    {
        public int maxLevel;
        public GameObject FXPrefab;
    }

    [SerializeField] TrailRenderer trailPrefab;
    /// <summary>
    /// Indexed by (int)GameModeSelected, so it needs one entry per game mode; speedIncreasePerLevel
    /// is indexed the same way.
    /// </summary>
    [SerializeField] protected List<float>      initialSpeed;
    [SerializeField] public Transform            trailLocation;
    [SerializeField] private float              trailHeight;
    [SerializeField] private ParticleSystem     grassCutFX;
    [SerializeField] private int                initialLevel;
    [SerializeField] private float              scaleIncreasePerLevel;
    [SerializeField] private float              massIncreasePerLevel;
    [SerializeField] List<float> speedIncreasePerLevel;
    [SerializeField] private float        uiOffsetYIncreasePerLevel;
    [SerializeField] private float        uiOffsetZIncreasePerLevel;
    [SerializeField] private float        uiOffsetScaleIncreasePerLevel;
    [SerializeField] protected GameObject uiObject;
    [SerializeField] private TextMeshProUGUI   nameText;
    [SerializeField] private GameObject   crown;
    [SerializeField] protected Transform        mangleFXLocation;
    [SerializeField] private List<FXPrefabPerLevel> mangleFXPrefabs;
    [SerializeField] private List<FXPrefabPerLevel> dustFXPrefabs;
    [SerializeField] private List<Renderer> renderersToDisableOnMowed;
    [SerializeField] private Collider           frontCollider;
    [SerializeField] private GameObject levelUIPrefab;

    protected         bool  canMove;
    protected         bool  canShowLevel;
    protected         Rigidbody rb;
    protected         bool  isDragging;
    private           int   currentLevel;
    /// <summary>
    /// newScale, newUiScale and newUiOffset are targets: Update eases the live values toward them,
    /// so LevelUp only has to change these.
    /// </summary>
    private           Vector3 newScale;
    private           Vector3 newUiScale;
    private           Vector3 newUiOffset;
    private           float speed;
    private           Garden2 currentGarden;
    private           Vector3 uiObjectOffset;
    private           Material[] characterMaterials;
    protected         bool alive;
    private           Vector3 crownScale;
    private           GameObject levelUI;

    #region SetPrivate

    public string CharacterName { get; set; }
    public int Score { get; set; }
    public bool IsMoving => canMove && isDragging;

    public int  CurrentLevel => currentLevel;

    public Color MainColor { get; private set; }

    /// <summary>
    /// trail is the one that currently follows the character; oldTrail is the previous one, which
    /// is still moved along until CreateTrail's delayed callback stops it.
    /// </summary>
    TrailRenderer trail;
    TrailRenderer oldTrail;

    void CreateTrail(float width)
    {
        if (trail != null)
        {
            // The captured local ties the callback to this specific trail, even after later calls
            // reassign trail and oldTrail.
            TrailRenderer stoppedTrail = trail;
            new Future(this, 1f, () =>
            {
                stoppedTrail.emitting = false;
                // oldTrail is cleared only if no newer CreateTrail call has replaced it; otherwise
                // a newer old trail would be dropped from UpdateTrail.
                if (oldTrail == stoppedTrail)
                {
                    oldTrail = null;
                }
            });
        }

        oldTrail = trail;
        trail = Instantiate(trailPrefab, transform.parent).GetComponent<TrailRenderer>();
        trail.startWidth = width;
        if (trail.materials.Length >= 1)
        {
            // Renderer.material returns this trail's own material instance, so recolouring it
            // leaves the prefab's shared material unchanged.
            var m = trail.material;
            m.color = Get<Game>().GetCurrentTrailColour();
            trail.material = m;
        }
        UpdateTrail();
    }

    #endregion SetPrivate

    protected virtual void Awake()
    {
        // The offset is taken from the scene layout before anything moves; Update adds it to the
        // character's position every frame.
        uiObjectOffset = uiObject.transform.position - transform.position;
        newUiOffset = uiObjectOffset;
        newUiScale = uiObject.transform.localScale;
        canMove = false;
        // Renderer.materials returns instanced copies; they are kept for SetColour and destroyed
        // in OnDestroy.
        characterMaterials = GetComponent<Renderer>().materials;
        crown.SetActive(false);
        crownScale = crown.transform.localScale;
        alive = true;
        currentLevel = initialLevel;
    }

    protected virtual void Start()
    {
        rb = GetComponent<Rigidbody>();
        isDragging = false;
        nameText.text = CharacterName;
        newScale = transform.localScale;
        currentGarden = null;
        // Speed starts from the per-mode entry (mode index 1 reads initialSpeed[1]), and LevelUp
        // adds to it.
        speed = initialSpeed[(int)Get<Game>().GameModeSelected];
        uiObject.SetActive(canShowLevel);

        if (Get<Game>().debugShowCharacterLevels)
        {
            levelUI = Instantiate(levelUIPrefab);
            levelUI.transform.SetParent(transform, false);
            Vector3 localTextPosition = levelUI.transform.position;
            // Puts the debug level label above the renderer's height, plus a fixed 0.38 margin.
            localTextPosition.y += GetComponent<Renderer>().bounds.size.y + 0.38f;
            levelUI.transform.position = localTextPosition;
            levelUI.GetComponent<LevelUI>().SetLevel(CurrentLevel);
        }


        // The first trail is as wide as the starting x scale; LevelUp recreates it at the grown
        // target width.
        CreateTrail(transform.localScale.x);
        var m = grassCutFX.main;
        m.startColor = Get<Game>().GetCurrentGrassCutFXColour();
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        if (canMove)
        {
            uiObject.transform.position = transform.position + uiObjectOffset;
            // Lerping with Time.deltaTime * 5 closes a fixed share of the remaining gap each frame
            // (about 8% per frame at 60 fps), so growth eases out instead of snapping.
            transform.localScale = Vector3.Lerp(transform.localScale, newScale, Time.deltaTime * 5f);
            uiObject.transform.localScale = Vector3.Lerp(uiObject.transform.localScale, newUiScale, Time.deltaTime * 5f);
            uiObjectOffset = Vector3.Lerp(uiObjectOffset, newUiOffset, Time.deltaTime * 5f);
            if (Get<Game>().IsCharacterInFirstPosition(this) && Get<Game>().GameModeSelected != EGameMode.SOLO)
            {
                // The tween starts only when the crown is switched on, scaling it by f *
                // crownScale as f goes from 0 to 1; while it stays on, nothing restarts.
                if (!crown.activeInHierarchy)
                {
                    crown.SetActive(true);
                    crown.transform.localScale = new Vector3(0, 0, 0);
                    new Tween(0, 1, 0.3f).Linear().OnUpdate((float f) => {
                        crown.transform.localScale = f * crownScale;
                    }).Start(this);
                }
            }
            else
            {
                crown.SetActive(false);
            }
        }

        // Runs even when the character can't move, so emitting switches off as soon as canMove or
        // alive drops.
        UpdateTrail();
    }

    void UpdateTrail()
    {
        Vector3 trailPosition = trailLocation.position;
        // The trail follows trailLocation horizontally but is pinned to the fixed world height
        // trailHeight.
        trailPosition.y = trailHeight;
        trail.transform.position = trailPosition;
        trail.emitting = alive && canMove;
        if (oldTrail != null)
        {
            oldTrail.transform.position = trailPosition;
            oldTrail.emitting = alive && canMove;
        }
    }

    protected virtual void FixedUpdate()
    {
        if (IsMoving)
        {
            // Velocity is overwritten every physics step, which replaces any vertical or
            // collision-driven motion; stopping sets it to zero instead of letting the body coast.
            rb.velocity = speed * transform.forward;
        }
        else
        {
            rb.velocity = Vector3.zero;
        }
    }
    
    private void LateUpdate()
    {
        // Runs after movement, so the garden is marked cut at the position reached this frame;
        // dead or idle characters cut nothing.
        if (IsMoving && alive && currentGarden != null)
        {
            currentGarden.SetGrassCut(this);
        }
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.GetComponent<Garden2>())
        {
            currentGarden = collider.GetComponent<Garden2>();
            grassCutFX.Play();
        }
        else if (collider.GetComponent<PickUp>() || (collider.transform.parent != null && collider.transform.parent.GetComponent<PickUp>()))
        {
            // A pick-up may have its trigger on a child collider, so the parent is checked as
            // well; MowPickUp works out which object holds the PickUp.
            MowPickUp(collider);
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        // Only leaving the current garden matters. Gardens still overlapped are queried again, the
        // one just left is dropped, and the nearest remaining one by centre distance takes over:
        // with two left at 4 and 9 units, the one at 4 wins.
        if (collider.GetComponent<Garden2>() && collider.GetComponent<Garden2>() == currentGarden)
        {
            var gardens = GetCurrentGardens();
            gardens.Remove(currentGarden);
            if(gardens.Count == 0)
            {
                currentGarden = null;
            }
            else if(gardens.Count == 1)
            {
                currentGarden = gardens[0];
            }
            else
            {
                // A garden 1000 or more units away is never chosen, which leaves currentGarden
                // null and stops the grass effect.
                float minDistance = 1000;
                Garden2 closestGarden = null;
                foreach(var g in gardens)
                {
                    var dist = Vector3.Distance(transform.position, g.transform.position);
                    if(dist < minDistance)
                    {
                        minDistance = dist;
                        closestGarden = g;
                    }
                }
                currentGarden = closestGarden;
            }
            if(currentGarden == null)
            {
                grassCutFX.Stop();
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Idle or dead characters neither mow nor get blocked here.
        if (!canMove || !alive)
        {
            return;
        }
        var ch = collision.collider.GetComponentInChildren<CharacterController>();
        if (ch != null && ch.IsAlive())
        {
            // Solo mangle cuando estoy por encima y apuntando hacia su centro
            var correctDirection = frontCollider.bounds.Contains(collision.contacts[0].point);
            // The forward direction dotted with the reversed contact normal must be non-negative,
            // so the character is not heading away from the contact. A mow also needs a contact
            // inside the front collider and a strictly higher level; equal levels never mow and go
            // to the not-mowable handler.
            var directionDot = Vector3.Dot(transform.forward.normalized, -1*collision.contacts[0].normal);
            if (CurrentLevel > ch.CurrentLevel && correctDirection && directionDot >= 0)
            {
                OnCharacterMowed(collision.collider);
            }
            else
            {
                OnCollisionWithNotMowableObject(collision.collider);
            }
        }
        else if(collision.collider.GetComponent<PickUp>())
        {
            MowPickUp(collision.collider);
        }
        else if(collision.collider.gameObject.layer == 13)//Obstacle layer!
        {
            OnCollisionWithNotMowableObject(collision.collider);
        }
    }

    private void MowPickUp(Collider collider)
    {
        var p = collider.GetComponent<PickUp>() != null ?
            collider.GetComponent<PickUp>() : collider.transform.parent.GetComponent<PickUp>();
        // A pick-up above the character's level acts as an obstacle. One at or below it is
        // collected only while the character is alive; a dead character's touch is ignored.
        if (currentLevel >= p.level)
        {
            if (alive)
            {
                Get<Game>().OnPickUpCollected(this, p);
                p.OnPicked(this);
                OnObjectMowed(collider);
            }
        }
        else
        {
            OnCollisionWithNotMowableObject(collider);
        }
    }

    protected virtual void OnCollisionWithNotMowableObject(Collider collider)
    {

    }

    protected virtual void OnCharacterMowed(Collider collider)
    {
        OnObjectMowed(collider);
        Get<Game>().OnCharacterMowed(this, collider.GetComponentInChildren<CharacterController>());
    }
    
    protected virtual void OnObjectMowed(Collider collider)
    {
        var mowedCharacter = collider.GetComponentInChildren<CharacterController>();
        var pickup = collider.GetComponent<PickUp>() != null ?
            collider.GetComponent<PickUp>() : collider.transform.parent.GetComponent<PickUp>();

        if(mowedCharacter == null)
        {
            // For hits that are not characters, effects play only for pick-ups, never when the
            // mower is an Enemy, and never for level-1 pick-ups (checked next).
            if(pickup == null || (pickup != null && this as Enemy))
            {
                return;
            }
        }
        if(pickup != null && pickup.level == 1)
        {
            return;
        }

        var colors = new List<Color>();
        // Colours come from the hit object's renderer, or from its parent's when the hit collider
        // sits on a child that has none.
        var materials = collider.GetComponentInChildren<Renderer>() != null ? collider.GetComponentInChildren<Renderer>().materials : collider.transform.parent.GetComponentInChildren<Renderer>().materials;
        foreach (var colormaterial in materials)
        {
            colors.Add(colormaterial.color);
        }

        GameObject mangleprefab = GetFXPrefabByLevel(CurrentLevel, mangleFXPrefabs);
        GameObject mangleFX = Instantiate(mangleprefab);
        mangleFX.transform.SetParent(mangleFXLocation, false);
        var systems = mangleFX.GetComponentsInChildren<ParticleSystem>();
        int i = 0;
        foreach (var system in systems)
        {
            var m = system.main;
            // Colours are reused in a cycle: with 2 colours and 3 particle systems, the systems
            // get colours 0, 1, 0.
            m.startColor = colors[i % colors.Count];
            ++i;
        }
    }

    public virtual void LevelUp()
    {
        // Only targets change here, and Update eases the visible scale and UI toward them; each
        // level moves the UI offset up and toward -z.
        currentLevel++;
        newScale += Vector3.one * scaleIncreasePerLevel;
        rb.mass += massIncreasePerLevel;
        speed += speedIncreasePerLevel[(int)Get<Game>().GameModeSelected];
        newUiScale += Vector3.one * uiOffsetScaleIncreasePerLevel;
        newUiOffset.y += uiOffsetYIncreasePerLevel;
        newUiOffset.z -= uiOffsetZIncreasePerLevel;
        if (levelUI != null)
        {
            levelUI.GetComponent<LevelUI>().SetLevel(CurrentLevel);
        }
        // A new trail is created because width is set at creation; the previous one keeps drawing
        // until CreateTrail's callback stops it.
        CreateTrail(newScale.x);
    }

    protected Vector3 GetSize()
    {
        return gameObject.GetComponent<Renderer>().bounds.size;
    }

    /// <summary>
    /// Retun list of gardens that current collider is on
    /// </summary>
    List<Garden2> GetCurrentGardens()
    {
        Vector3 size = GetSize();
        List<Garden2> gardens = new List<Garden2>();
        // OverlapBox takes half extents, so halving the renderer bounds gives a box the size of
        // the character's bounds, axis-aligned at its position.
        Collider[] colliders = Physics.OverlapBox(transform.position, new Vector3(size.x / 2, size.y / 2, size.z / 2));
        foreach (Collider c in colliders)
        {
            if (c.gameObject.GetComponent<Garden2>())
            {
                gardens.Add(c.gameObject.GetComponent<Garden2>());
            }
        }

        return gardens;
    }

    /// <summary>
    /// Batch collection skips MowPickUp's alive check and its mow effects; pick-ups above the
    /// character's level are skipped, not treated as obstacles.
    /// </summary>
    public void OnPickUpsCollected(List<PickUp> pickUps)
    {
        foreach(var pickup in pickUps)
        {
            if (currentLevel >= pickup.level)
            {
                Get<Game>().OnPickUpCollected(this, pickup);
                pickup.OnPicked(this);
            }
        }
    }

    public virtual void StartMoving()
    {
        canMove = true;
   }

    public virtual void StopMoving()
    {
        canMove = false;
        // Once stopped, the character no longer collides with any other character.
        IgnoreCollisionsWithOtherCharacters(true);
    }

    public bool IsAlive()
    {
        return alive;
    }
    
    public void SetColour(Color color)
    {
        MainColor = color;
        // The main colour goes into material slot 1; with fewer than two materials, only MainColor
        // is stored and the renderer is left unchanged.
        if (characterMaterials.Length >= 2)
        {
            characterMaterials[1].color = MainColor;
            GetComponent<Renderer>().materials = characterMaterials;
        }
    }

    protected virtual void OnDestroy()
    {
        // The material copies taken in Awake belong to this character, so they are destroyed along
        // with it.
        foreach(var material in characterMaterials)
        {
            Destroy(material);
        }
    }

    public void ShowLevel(bool show)
    {
        // Takes effect the next time the UI is shown, since Start and OnRespawned read it.
        canShowLevel = show;
    }

    public virtual void AddScore(int score)
    {
        Score += score;
    }

    public virtual void OnMowed()
    {
        var dustprefab = GetFXPrefabByLevel(CurrentLevel, dustFXPrefabs);
        GameObject dust = Instantiate(dustprefab);
        dust.transform.position = transform.position;
        var systems = dust.GetComponentsInChildren<ParticleSystem>();
        foreach (var system in systems)
        {
            var m = system.main;
            m.startColor = MainColor;
        }
        // The dust effect is spawned before alive goes false; trails stop emitting on the next
        // UpdateTrail.
        alive = false;
        foreach(var renderer in renderersToDisableOnMowed)
        {
            renderer.enabled = false;
        }
        IgnoreCollisionsWithOtherCharacters(true);
        uiObject.SetActive(false);
    }

    public virtual void OnRespawned()
    {
        foreach (var renderer in renderersToDisableOnMowed)
        {
            renderer.enabled = true;
        }
        IgnoreCollisionsWithOtherCharacters(false);
        uiObject.SetActive(canShowLevel);
        alive = true;
    }

    GameObject GetFXPrefabByLevel(int level, List<FXPrefabPerLevel> prefabs)
    {
        // The first match wins: with maxLevel entries 3 and 6, level 4 gets the second prefab, and
        // level 8 falls through to the last one.
        foreach (var prefabPerLevel in prefabs)
        {
            if (level <= prefabPerLevel.maxLevel)
            {
                return prefabPerLevel.FXPrefab;
            }
        }

        return prefabs[prefabs.Count - 1].FXPrefab;
    }

    void IgnoreCollisionsWithOtherCharacters(bool ignore)
    {
        // Copying into a new list lets this character be removed without changing Game's
        // AllCharacters.
        List<CharacterController> characters = new List<CharacterController>();
        characters.AddRange(Get<Game>().AllCharacters);
        characters.Remove(this);
        var cs = GetComponents<Collider>();
        foreach (var character in characters)
        {
            var ccs = character.GetComponents<Collider>();
            foreach (var c1 in cs)
            {
                foreach (var c2 in ccs)
                {
                    // Every collider of this character is paired with every collider of each other
                    // character, so compound colliders are covered.
                    Physics.IgnoreCollision(c1, c2, ignore);
                }
            }
        }
    }

    void IgnoreCollisionsWithObjects(List<PickUp> pickUps, bool ignoreTrigger)
    {
        var cs = GetComponents<Collider>();
        foreach(var pickUp in pickUps)
        {
           var cc = pickUp.gameObject.GetComponentsInChildren<Collider>();
            foreach (var c1 in cs)
            {
                foreach (var c2 in cc)
                {
                    // When ignoreTrigger is true, the pick-up's trigger colliders are ignored and
                    // solid ones still collide; when false, it is the reverse.
                    var shouldIgnore = c2.isTrigger ? (ignoreTrigger) : (!ignoreTrigger);
                    Physics.IgnoreCollision(c1, c2, shouldIgnore);
                }
            }
        }
    }

    public void InitialiseIgnoreCollisionsWithObjects(List<PickUp> pickUps)
    {
        // Initial setup: pick-ups are touched only through their solid colliders.
        IgnoreCollisionsWithObjects(pickUps, true);
    }

    public void IgnoreCollisionsWithObjects(List<PickUp> pickUps)
    {
        // Switches to touching pick-ups only through their trigger colliders.
        IgnoreCollisionsWithObjects(pickUps, false);
    }
}
