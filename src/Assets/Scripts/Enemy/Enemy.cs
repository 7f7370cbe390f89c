/*
 * AI steering for a non-player character that either chases the nearest weaker character or
 * wanders to sampled waypoints. Each physics step, FixedUpdate asks ShouldFindNextLocationToFollow
 * whether to re-plan, calls FindNextLocationToFollow when it says yes, and then turns toward the
 * current target. The colliding flag is set by collision callbacks, read through IsColliding, and
 * cleared by FindNextTargetWayPoint. Waypoints come from random sampling inside map bounds.
 * Raycasts along each candidate line score it by the pickups it crosses. Mowing, being mowed and
 * levelling up also reset targets or distances.
 */
using System.Collections.Generic;
using UnityEngine;

public class Enemy : CharacterController
{
    [SerializeField]
	private float maxTimeFollowingCharacter;
	[SerializeField]
	private int levelCapToFollowCharacter;
	[SerializeField]
	private float probabilityToFollowCharacter;
	[SerializeField]
	private int levelCapToStayInnerArea;

	public bool IsUsingCheat;

	private CharacterController characterToFollow;
	private Vector3 targetWayPoint;
	private bool followingCharacter;
	private float followTimestamp;
	private float collisionTimestamp;
	private bool colliding;
	private float minDistance;
	private float closeDistance;
	private EGameMode gameMode;

	private bool IsColliding
	{
		// True while moving when a blocking collision was reported or the body has slowed below 1
		// unit per second, which is treated as being stuck.
		get { return IsMoving && (colliding || rb.velocity.magnitude < 1f); }
	}

	protected override void Start()
	{
		base.Start();
		transform.rotation = Quaternion.identity;
		FindNextLocationToFollow();
		minDistance = GetSize().x * 4f;
		closeDistance = GetSize().x * 3f;
		gameMode = Singleton.Get<Game>().GameModeSelected;
	}

	protected override void FixedUpdate()
	{
		if (IsMoving)
		{
			if (ShouldFindNextLocationToFollow())
			{
				FindNextLocationToFollow();
			}
			var characterToFollowLocation = GetCurrentLocationToFollow();
			// Zeroing the quaternion's x and z and then normalizing keeps only rotation about the
			// vertical axis, so the enemy never pitches or rolls toward a target above or below
			// it.
			var r = Quaternion.LookRotation(characterToFollowLocation - transform.position, transform.up);
			r.x = 0;
			r.z = 0;
			rb.MoveRotation(Quaternion.Slerp(transform.rotation, r.normalized, Time.deltaTime * 10f));
		}

		base.FixedUpdate();
	}

	protected override void Update()
	{
		base.Update();
	}

	private bool ShouldFindNextLocationToFollow()
	{
		if (IsColliding)
		{
			return true;
		}

		if (followingCharacter)
		{
			// A chase ends when the target is gone or dead, when maxTimeFollowingCharacter seconds
			// have passed in real time, or when the target has caught up in level.
			return characterToFollow == null || !characterToFollow.IsAlive() || (Time.realtimeSinceStartup - followTimestamp) >= maxTimeFollowingCharacter
				|| CurrentLevel <= characterToFollow.CurrentLevel;
		}
		// A waypoint counts as reached within 2 units.
		return Vector3.Distance(transform.position, targetWayPoint) < 2f;
	}

	private CharacterController GetRandomMowableCharacter()
	{
		var characters = new List<CharacterController>();
		characters.AddRange(Singleton.Get<Game>().AliveCharacters);
		characters.Remove(this);
		if (characters.Count > 0)
		{
			var index = Random.Range(0, characters.Count);
			// Each rejected entry (the current target or one not below this level) is removed
			// before re-rolling, so the loop ends once a valid pick is found or the list is empty.
			while (characters.Count > 0 && (characters[index] == characterToFollow || CurrentLevel <= characters[index].CurrentLevel))
			{
				characters.RemoveAt(index);
				index = Random.Range(0, characters.Count);
			}
			if (characters.Count > 0)
			{
				return characters[index];
			}
		}
		return null;
	}

	private CharacterController GetNearestMowableCharacter()
	{
		var characters = new List<CharacterController>();
		characters.AddRange(Singleton.Get<Game>().AliveCharacters);
		characters.Remove(this);
		var smallestDistance = 1000000f;
		CharacterController ret = null;
		foreach (var c in characters)
		{
			var d = Vector3.Distance(transform.position, c.transform.position);
			// Only characters of a strictly lower level qualify, and null is returned when none
			// do.
			if (CurrentLevel > c.CurrentLevel && d < smallestDistance)
			{
				smallestDistance = d;
				ret = c;
			}
		}
		return ret;
	}

	private void FindNextLocationToFollow()
	{
		if (IsColliding && gameMode != EGameMode.BATTLE)
		{
			FindNextTargetWayPoint();
		}
		else
		{
			// && binds tighter than ||, so battle mode always tries to chase. Otherwise both the
			// roll and the level cap must pass: with probability 0.3 the integer roll 0..99 passes
			// for 0..30, which is 31 values out of 100.
			var followCharacter = gameMode == EGameMode.BATTLE || Random.Range(0, 100) <= probabilityToFollowCharacter * 100f && CurrentLevel <= levelCapToFollowCharacter;
			if (followCharacter)
			{
				var character = GetNearestMowableCharacter();
				if (character != null)
				{
					characterToFollow = character;
					followingCharacter = true;
					followTimestamp = Time.realtimeSinceStartup;
				}
				else
				{
					FindNextTargetWayPoint();
				}
			}
			else
			{
				FindNextTargetWayPoint();
			}
		}
	}

	private void FindNextTargetWayPoint()
	{
		// While wandering freely, the waypoint is a point closeDistance straight ahead, unless the
		// ray to it first hits a pickup above this level. Previous chasing or a collision forces a
		// sampled waypoint.
		if (!followingCharacter && !IsColliding)
		{
			var forward = transform.position + transform.forward * closeDistance;
			var objectInForwardDirection = GetClosestObjectInDirection(forward);
			if (objectInForwardDirection == null || objectInForwardDirection.GetComponent<PickUp>() == null || CurrentLevel >= objectInForwardDirection.GetComponent<PickUp>().level)
			{
				targetWayPoint = forward;
			}
			else
			{
				targetWayPoint = GetCandidateTargetWayPoint();
			}
		}
		else
		{
			targetWayPoint = GetCandidateTargetWayPoint();
		}

		// Clears any chase and the collision flag, so IsColliding depends only on speed until the
		// next collision callback.
		characterToFollow = null;
		followingCharacter = false;
		colliding = false;
	}

	private Vector3 GetCandidateTargetWayPoint()
	{
		var map = Singleton.Get<Game>().Map;

		Bounds areaBounds;
		// Characters above levelCapToStayInnerArea roam the closest outer area, the rest the
		// closest inner area.
		if (CurrentLevel > levelCapToStayInnerArea)
		{
			areaBounds = map.GetClosestOuterAreaBounds(transform.position);
		}
		else
		{
			areaBounds = map.GetClosestInnerAreaBounds(transform.position);
		}

		Vector3 candidate;
		List<Vector3> candidates = new List<Vector3>();
		var maxCandidates = 10;
		var candidateCounter = 0;
		var maxAttempts = 100;
		var attempts = 0;
		// Draws up to 100 random points at the current height and keeps at most 10 that pass
		// IsACandidateTargetPoint.
		do
		{
			var x = Random.Range(areaBounds.min.x, areaBounds.max.x);
			var y = transform.position.y;
			var z = Random.Range(areaBounds.min.z, areaBounds.max.z);
			candidate = new Vector3(x, y, z);

			if (IsACandidateTargetPoint(candidate))
			{
				candidateCounter++;
				candidates.Add(candidate);
			}
		} while (candidateCounter < maxCandidates && ++attempts < maxAttempts);

		var smallestDistance = 100000f;
		var closestCandidate = Vector3.zero;
		var candidateWithBiggestObject = Vector3.zero;
		var biggestLevel = 0;
		foreach (var c in candidates)
		{
			var d = Vector3.Distance(transform.position, c);
			if (d < smallestDistance)
			{
				smallestDistance = d;
				closestCandidate = c;
			}

			var objectInCandidateDirection = GetClosestObjectInDirection(c);
			if (objectInCandidateDirection != null)
			{
				var pickUp = objectInCandidateDirection.GetComponent<PickUp>();
				if (pickUp != null)
				{
					if (pickUp.level <= CurrentLevel && pickUp.level > biggestLevel)
					{
						biggestLevel = pickUp.level;
						candidateWithBiggestObject = c;
					}	
				}
			}
		}
		// Prefers the candidate whose line crosses the highest-level pickup this enemy can mow,
		// else the closest one. With no candidates at all, Vector3.zero is returned.
		if (biggestLevel > 0)
			return candidateWithBiggestObject;
		return closestCandidate;
	}

	private Vector3 GetFarthestCandidateTargetWayPoint()
	{
		var mapBounds = Singleton.Get<Game>().GetMapBounds();
		Vector3 candidate;
		List<Vector3> candidates = new List<Vector3>();
		var maxCandidates = 10;
		var candidateCounter = 0;
		var maxAttempts = 100;
		var attempts = 0;
		// Same sampling as GetCandidateTargetWayPoint but over the whole map, and it keeps the
		// farthest point, or Vector3.zero if none pass.
		do
		{
			var x = Random.Range(mapBounds.min.x, mapBounds.max.x);
			var y = transform.position.y;
			var z = Random.Range(mapBounds.min.z, mapBounds.max.z);
			candidate = new Vector3(x, y, z);

			if (IsACandidateTargetPoint(candidate))
			{
				candidateCounter++;
				candidates.Add(candidate);
			}
		} while (candidateCounter < maxCandidates && ++attempts < maxAttempts);

		var biggestDistance = 0f;
		var farthestCandidate = Vector3.zero;
		foreach (var c in candidates)
		{
			var d = Vector3.Distance(transform.position, c);
			if (d > biggestDistance)
			{
				biggestDistance = d;
				farthestCandidate = c;
			}
		}
		return farthestCandidate;
	}
	
	private bool IsACandidateTargetPoint(Vector3 candidate)
	{
		// A point is rejected only when both hold: it lies ahead while colliding, or nearer than
		// minDistance while not colliding; and the line to it hits a pickup above this level.
		return !(((IsColliding && Vector3.Dot(transform.forward.normalized, candidate - transform.position) >= 0f)
				  || (!IsColliding && Vector3.Distance(transform.position, candidate) < minDistance))
				 && WillCollideWithNotMowableObject(candidate, false));
	}

	private Vector3 GetCurrentLocationToFollow()
	{
		if (followingCharacter)
			return characterToFollow != null ? characterToFollow.transform.position : Vector3.zero;
		return targetWayPoint;
	}

	public override void StartMoving()
	{
		base.StartMoving();
		isDragging = true;
	}

	protected override void OnCollisionWithNotMowableObject(Collider collider)
	{
		colliding = true;
	}

	public override void LevelUp()
	{
		base.LevelUp();
		// The wander radius grows with level: with size.x 1 at level 2 it becomes 6.
		minDistance = GetSize().x * (4 + CurrentLevel);
		closeDistance = GetSize().x * 3f;
	}

	private GameObject GetClosestObjectInDirection(Vector3 location)
	{
		Vector3 origin = transform.position;
		Vector3 direction = location - origin;
		// Bit mask selecting only physics layer 26.
		var layer = 1 << 26;
		RaycastHit[] hits = Physics.RaycastAll(origin, direction,
			Vector3.Distance(transform.position, location), layer);
		GameObject ret = null;
		// Hits are ranked by the distance to the hit object's transform, not the hit point, and
		// objects whose transform lies beyond the target location are ignored.
		var smallest = Vector3.Distance(transform.position, location);
		foreach (var hit in hits)
		{
			var d = Vector3.Distance(transform.position, hit.transform.position);
			if (d < smallest)
			{
				ret = hit.collider.gameObject;
				smallest = d;
			}
		}
		return ret;
	}

	private bool WillCollideWithNotMowableObject(Vector3 location, bool includeEnemies)
	{
		var objectInForwardDirection = GetClosestObjectInDirection(location);
		if (objectInForwardDirection != null)
		{
			// Enemies block only when at least this character's level and when includeEnemies is
			// set. Pickups block only when strictly above this level.
			if (includeEnemies && objectInForwardDirection.GetComponentInChildren<CharacterController>()
				&& CurrentLevel <= objectInForwardDirection.GetComponentInChildren<CharacterController>().CurrentLevel)
			{
				return true;
			}

			if (objectInForwardDirection.GetComponent<PickUp>() && CurrentLevel < objectInForwardDirection.GetComponent<PickUp>().level)
			{
				return true;
			}
		}
		return false;
	}

	protected override void OnObjectMowed(Collider collider)
	{
		base.OnObjectMowed(collider);
		// After each mow, retargets the highest-level mowable pickup within closeDistance. Ties go
		// to the nearer one, and the point's height is flattened to this character's height.
		var objectsAround = Physics.OverlapSphere(transform.position, closeDistance);
		Collider bestPickUpLeft = null;
		var bestLevel = 0f;
		foreach (var o in objectsAround)
		{
			var pickUp = o.GetComponent<PickUp>();
			if (pickUp && CurrentLevel >= pickUp.level)
			{
				if (pickUp.level > bestLevel)
				{
					bestLevel = pickUp.level;
					bestPickUpLeft = o;
				}
				else if (pickUp.level == bestLevel)
				{
					var d1 = Vector3.Distance(transform.position, bestPickUpLeft.transform.position);
					var d2 = Vector3.Distance(transform.position, o.transform.position);
					if (d2 < d1)
					{
						bestLevel = pickUp.level;
						bestPickUpLeft = o;
					}
				}
			}
		}

		if (bestPickUpLeft != null)
		{
			characterToFollow = null;
			followingCharacter = false;
			targetWayPoint = bestPickUpLeft.transform.position;
			targetWayPoint.y = transform.position.y;
		}
		else
		{
			FindNextTargetWayPoint();
		}
	}

	public override void OnMowed()
	{
		base.OnMowed();
		// In battle mode a mowed enemy stops and disables every child collider. Otherwise it drops
		// its chase and flees to the farthest sampled point.
		if (Singleton.Get<Game>().GameModeSelected == EGameMode.BATTLE)
		{
			StopMoving();
			var colliders = GetComponentsInChildren<Collider>();
			foreach (var c in colliders)
			{
				c.enabled = false;
			}
		}
		else
		{
			characterToFollow = null;
			followingCharacter = false;
			colliding = false;
			targetWayPoint = GetFarthestCandidateTargetWayPoint();
		}
	}

	public bool IsVisible()
	{
		var planes = GeometryUtility.CalculateFrustumPlanes(Camera.main);
		// Visible means the MeshRenderer bounds intersect the main camera's frustum.
		return GeometryUtility.TestPlanesAABB(planes, GetComponent<MeshRenderer>().bounds);
	}

	public override void AddScore(int score)
	{
		var rScore = score;
		// Below the game's cheat level cap the score is skewed. A single point becomes a chance
		// roll: extra 0.25 gives 2 points on rolls 0..24 of 0..99, while a negative extra gives
		// that chance of 0. Larger scores scale by (1 + extra) and round half away from zero, so 5
		// × 1.1 = 5.5 gives 6.
		if (IsUsingCheat && CurrentLevel < Singleton.Get<Game>().GetMaxLevelToApplyCheat())
		{
			var cheatExtra = Singleton.Get<Game>().GetCheatExtraPercentage();
			if (rScore == 1)
			{
				cheatExtra *= 100f;
				if (cheatExtra < 0) rScore = Random.Range(0, 100) < -cheatExtra ? 0 : 1;
				else rScore = Random.Range(0, 100) < cheatExtra ? 2 : 1;
			}
			else
			{
				var scoreFloat = rScore * (1f + cheatExtra);
				rScore = (int) System.Math.Round(scoreFloat, System.MidpointRounding.AwayFromZero);
			}
		}
		base.AddScore(rScore);
	}
}
