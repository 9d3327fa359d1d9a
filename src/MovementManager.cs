using UnityEngine;
using System.Collections.Generic;

public class MovementManager
{
	/// <summary>
	/// This list is shared across all calls, so Move must not run concurrently.
	/// </summary>
	static List<RaycastHit> realHits = new List<RaycastHit> ();

	//This method calculates a new position for the blob being moved based on the given speed and direction
	public static Vector3 Move (Player a_blobBeingMoved, Vector3 a_dir, float a_speed, bool a_fromDash = false)
	{
		//Declare constants based on which values won't change
		float timeDelta = Time.deltaTime;
		float movedDistance = timeDelta * a_speed;

		Vector3 blobStartPos = a_blobBeingMoved.transform.position;

		Vector3 movement = movedDistance * a_dir;

		// A zero radius would make the sphere casts degenerate, so the radius is never allowed
		// below 0.1.
		float blobStartingRadius = Mathf.Max(a_blobBeingMoved.preScaleRadius * a_blobBeingMoved.scaledRadius, 0.1f); //avoid a 0 radius

		//*********************************************************
		// BLOB COLLISIONS
		//Check if the player is intersecting with other blobs. 

		if (Player.instances != null && a_blobBeingMoved != null)
		{
			float checkDist = movedDistance + blobStartingRadius;
			for (int i = 0; i < Player.instances.Count; i++)
			{
				Player other_player = Player.instances[i];

				//Check for a null reference exception - This was causing a rare bug in tutorial if a NPC was destroyed as the Palyer was created
				if (other_player == null)
				{
					continue;
				}

				//Don't collide with ourselves
				if (other_player == a_blobBeingMoved)
				{
					continue;
				}

				if (other_player.isDead)
				{
					continue;
				}

				//Check if we're going past it
				float collDistSqr = (checkDist + other_player.scaledRadius) * (checkDist + other_player.scaledRadius);
				Vector3 dirToPlayer = other_player.transform.position - blobStartPos;
				// Each overlapping player pushes the movement back by a tenth of the offset, so
				// the push grows with distance within the range; two players 2 units apart add 0.2
				// units.
				if (dirToPlayer.sqrMagnitude < collDistSqr) //if it's going past, force it not to
				{
					movement += -dirToPlayer * 0.1f;
					movement.y = 0;
				}
			}
		}

		realHits = CheckForCollisionsInDirection (blobStartPos, blobStartingRadius, a_dir, movedDistance);
		// Wall checks come after the player push, so walls can cancel a push into them.
		movement = CheckWallCollisions (realHits, movement, blobStartPos, movedDistance, blobStartingRadius, a_blobBeingMoved);
		//Finally add our movement to the blob's current position with world boundry clamping
		return BoundsManager.instance.Clamp (blobStartPos + movement);
	}

	static Vector3 CheckWallCollisions (List<RaycastHit> a_hits, Vector3 a_dir, Vector3 a_pos, float a_moveDistance, float a_radius, Player a_blobBeingMoved)
	{
		Vector3 ret = a_dir;
		if (a_hits.Count != 0)
		{
			//any corners?
			if (a_hits.Count == 1)
			{
				//One wall - just slide along it
				ret = new Vector3 (ret.x, 0, ret.z);
				// This reads the shared realHits rather than a_hits; Move passes the same list, so
				// they agree.
				ret = ret - Vector3.Project (ret, realHits[0].normal); //project then subtract
				ret = new Vector3 (ret.x, 0, ret.z);

				//Check if blob is in corner
				if (Physics.Raycast (a_pos, ret, a_moveDistance, Global.WALL_LAYER))
				{
					ret = Vector3.zero; //in a corner
				}
			}
			else if (a_hits.Count == 2)
			{
				// The average of the two normals points out of the corner, and the step is a fifth
				// of the move distance.
				Vector3 testCornerDir = (a_hits[0].normal + a_hits[1].normal).normalized;
				ret = testCornerDir * a_moveDistance * 0.2f; //move away from corner
				ret.y = 0;
			}
			else
			{
				ret = Vector3.zero; //3 walls, that's bad.
			}
		}

		// Stop the player getting stuck in corners
		if (a_blobBeingMoved.timeCollidingWithWall > 0.1f && a_hits.Count > 0)
		{
			List<RaycastHit> hitsLeft = CheckForCollisionsInDirection (a_pos, a_radius, Helpers.Vec3Left, a_moveDistance);
			if (hitsLeft.Count != 0)
			{
				List<RaycastHit> hitsRight = CheckForCollisionsInDirection (a_pos, a_radius, Helpers.Vec3Right, a_moveDistance);
				if (hitsRight.Count != 0)
				{
					List<RaycastHit> hitsBack = CheckForCollisionsInDirection (a_pos, a_radius, Helpers.Vec3Back, a_moveDistance);
					if (hitsBack.Count != 0)
					{
						List<RaycastHit> hitsForwards = CheckForCollisionsInDirection (a_pos, a_radius, Helpers.Vec3Forwards, a_moveDistance);
						if (hitsForwards.Count != 0)
						{
							float shortestCollisionDist = float.PositiveInfinity;
							Vector3 shortestCollisionDir = Helpers.Vec3Zero;
							for (int i = 0; i < 4; i++)
							{
								Vector3 testDir = Helpers.Vec3Zero;
								switch (i)
								{
									case 0:
										testDir = Helpers.Vec3Right;
										break;
									case 1:
										testDir = Helpers.Vec3Left;
										break;
									case 2:
										testDir = Helpers.Vec3Back;
										break;
									case 3:
										testDir = Helpers.Vec3Forwards;
										break;
								}

								float testDist = GetClosestCollisionDistanceFromPlayer (a_pos, testDir, a_radius, a_moveDistance);
								if (testDist < shortestCollisionDist)
								{
									shortestCollisionDist = testDist;
									shortestCollisionDir = testDir;
								}
							}

							ret = shortestCollisionDir * a_moveDistance;
						}
					}
				}
			}
		}

		return ret;
	}

	private static float GetClosestCollisionDistanceFromPlayer (Vector3 a_pos, Vector3 a_direction, float a_radius, float a_distance)
	{
		// The cast starts outside the geometry and sweeps back, since a sphere cast misses
		// colliders it starts inside. With a distance of 1, start = 1*2*1 + 10 = 12.
		float start = a_distance*2.0f * a_distance + 10.0f;
		// Walls and one-sided walls together.
		RaycastHit[] hits = Physics.SphereCastAll (a_pos + a_direction * start, a_radius, -a_direction, start, Global.WALL_LAYER | Global.ONE_SIDED_WALL);

		float max = 0.0f;

		for (int idx = 0; idx < hits.Length; ++idx)
		{
			if (hits[idx].distance > max)
			{
				max = hits[idx].distance;
			}
		}

		// The result is start minus the farthest hit distance along the backward sweep.
		return start - max;
	}

	//This methods checks if a movement in a given direction would result in 
	//a collision with the environment. Returns the hits that block it
	private static List<RaycastHit> CheckForCollisionsInDirection (Vector3 a_pos, float a_radius, Vector3 a_unscaledDir, float a_distance)
	{
		var scaledDir = a_unscaledDir * a_distance;
		var ret = new List<RaycastHit> ();

		// One-sided walls have their own layer; they are cast separately so they can be
		// filtered by direction.
		RaycastHit[] raycastHits = Physics.SphereCastAll (a_pos, a_radius, scaledDir, a_distance * 2.0f, Global.WALL_LAYER);
		RaycastHit[] spawnHits = Physics.SphereCastAll (a_pos, a_radius, scaledDir, a_distance * 2.0f, Global.ONE_SIDED_WALL);

		// During the start countdown, one-sided walls block in both directions so players stay
		// inside their spawn areas.
		if (PhotonGameController.instance.isInGameStartCountdown)
		{
			RaycastHit[] allHits = raycastHits;
			raycastHits = new RaycastHit[allHits.Length + spawnHits.Length];
			allHits.CopyTo (raycastHits, 0);
			spawnHits.CopyTo (raycastHits, allHits.Length);
			spawnHits = new RaycastHit[0];
		}

		for (int i = 0; i < raycastHits.Length; i++)
		{
			float dot = Vector3.Dot (raycastHits[i].normal, a_unscaledDir);
			//if it's not directly 90 degrees then it's a hit
			if (dot < 0.9f)
			{
				ret.Add (raycastHits[i]);
			}
		}

		for (int i = 0; i < spawnHits.Length; i++)
		{
			float dot = Vector3.Dot (spawnHits[i].normal, a_unscaledDir);
			//if we want to go the opposite direction, this needn't stop us
			if (dot > 0.9f)
			{
				continue;
			}

			// Every collider on layer 18 must carry a OneSidedWall, or this line throws.
			Vector2 safeDir = spawnHits[i].collider.GetComponent<OneSidedWall>().allowedMoveDirection;
			float goodness = Vector2.Dot (Helpers.Vec3To2 (a_unscaledDir), safeDir);
			if (goodness < 0.0f)
			{
				ret.Add (spawnHits[i]);
			}
		}

		return ret;
	}
}
