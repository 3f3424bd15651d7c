using System;
using System.Collections;
using UnityEngine;

public class EnemyController : UnitController
{
	private const float ENEMY_WANDER_RANGE = 15f; // Max distance from original position
	private const float ENEMY_WANDER_DIST = 4f; // Max distance to a random point in range

	private const float WANDER_MIN_TIME = 5f; // Min wait time between wander jumps
	private const float WANDER_MAX_TIME = 15f; // Max wait time between wander jumps

	public Transform targetView;
	[TextArea(3, 10)]
	public string description;
	[HideInInspector] public bool spawnExit; // Attach a level exit upon killing a boss

	// Enemy skin (child 0 generally)

	private GameObject enemySkin;

	// Delays AI a bit if not close to target

	private float dormantTime;

	// Enemy drops out of sky

	private float landingTime;

	// Wander time (sometimes enemies chase the player, sometimes they walk away)

	private float wanderTime;
	private Vector3 wanderBase;

	private void Start()
	{
		// Attempt to find child skin

		Transform t = transform.GetChild(0);
		if (t != null)
		{
			enemySkin = t.gameObject;

			// Hide if required

			if (mode == Mode.LANDING)
			{
				enemySkin.SetActive(false);
			}
		}

		// Remember start position for wandering

		wanderBase = transform.position;
	}

	private void Update()
	{
		// Dormant

		if (dormantTime > 0f)
		{
			dormantTime -= Time.deltaTime;
			return;
		}

		if (mode == Mode.LANDING) // Falling down from sky
		{
			landingTime -= Time.deltaTime;

			// Update skin position

			if (enemySkin != null)
			{
				// Going down by 2 is a nice height and 4/5 ending offset forward

				enemySkin.transform.localPosition = new Vector3(0f, 2f * landingTime, -4f * landingTime);

				// Make sure skin is back on

				if (!enemySkin.activeSelf)
				{
					enemySkin.SetActive(true);
				}
			}

			// Look at player in final phase

			if (landingTime <= 0.5f)
			{
				// Needs a current player during landing, otherwise this throws.
				Quaternion dest = Quaternion.LookRotation(PlayerManager.current.transform.position - transform.position);
				Quaternion turned = Quaternion.Lerp(transform.rotation, dest, 2f * Time.deltaTime);
				transform.rotation = Quaternion.Euler(0f, turned.eulerAngles.y, 0f); // Flatten to only turn in Y axis
			}

			// End of landing

			if (landingTime <= 0f)
			{
				// The minimap icon appears only after landing ends.
				mode = Mode.IDLE; // ProcessAI will switch to chase mode

				miniMapImage.gameObject.SetActive(true);
			}

			if (anim != null && anim.enabled)
			{
				anim.SetFloat(Names.AnimLandingTime, landingTime);
			}
		}
		else if (playing && health > 0L)
		{
			// Pick closest target if none, dead, or idle for a while

			if (currTarget == null || currTarget.health <= 0L || (mode == Mode.IDLE && Time.time > targetTime + 0.5f))
			{
				// An idle enemy re-picks its closest target every half second.
				SetTarget(PlayerManager.ClosestFriendly(transform.position));
			}

			// Check if should enable/disable components (depending on whether player is close or not)
			// Target has to be active also

			bool targetIsActive = TargetUpdate();

			// Local variable for optimization

			PlayerController player = PlayerManager.current;

			// Avoid skin and stuff if player is dead

			if (player != null && player.health > 0L)
			{
				// Have a 1 second break if enemy is deactivated by distance

				if (!targetIsActive)
				{
					// A target out of range puts the enemy to sleep for a second, which skips all
					// AI.
					dormantTime = 1f;
				}

				if (anim != null && anim.enabled != targetIsActive)
				{
					anim.enabled = targetIsActive;
				}

				if (nav != null && nav.enabled != targetIsActive && health > 0L)
				{
					nav.enabled = targetIsActive; // Disable path to keep away
				}

				if (enemySkin != null && enemySkin.activeSelf != targetIsActive)
				{
					// Turning off extra parent turns off animator, so have to disable just mesh

					enemySkin.SetActive(targetIsActive);
				}

				if (healthBar != null && healthBar.gameObject.activeSelf != targetIsActive)
				{
					healthBar.gameObject.SetActive(targetIsActive);
				}
			}

			// Act if active

			if (targetIsActive)
			{
				if (mode == Mode.MOVE || mode == Mode.ATTACK)
				{
					wanderBase = transform.position; // Set wander base if not attacking
				}
				else if (mode == Mode.IDLE)
				{
					// Only wander if close to target so players don't wake up sleeping enemies

					if (Time.time > wanderTime && currTarget != null)
					{
						// Constrain to wander range

						if ((currTarget.transform.position - wanderBase).sqrMagnitude < ENEMY_WANDER_RANGE * ENEMY_WANDER_RANGE)
						{
							wanderTime = Time.time + UnityEngine.Random.Range(WANDER_MIN_TIME, WANDER_MAX_TIME);

							Vector2 range = UnityEngine.Random.insideUnitCircle * ENEMY_WANDER_DIST;
							Vector3 v = wanderBase + new Vector3(range.x, 0, range.y);
							Move(v, false); // Don't need move check as AI handles

							mode = Mode.WANDER;
						}
					}
				}
			}

			// Update animator

			AnimUpdate();
		}
	}

	// Set up landing mode

	public void SetLanding()
	{
		landingTime = 5f;
		mode = Mode.LANDING;
	}

	// Alter described death animation a little

	protected override IEnumerator Died()
	{
		// Build might not be exclusive to bosses when type is Boss, adjust.

		UnitStats.Build bossBuild = stats.build;
		// Only boss types, critters and enemy objects keep their build for XP; everything else
		// counts as None.
		if (!stats.IsBossType() && bossBuild != UnitStats.Build.Critter && bossBuild != UnitStats.Build.EnemyObject)
		{
			bossBuild = UnitStats.Build.None;
		}

		// Each time you earn rewards, update enemy count

		long xp = GameManager.EnemyXP(stats.level, bossBuild);
		if (xp <= 0L)
		{
			xp = 1L; // Safe minimum
		}

		// Coins are a quarter of XP, rounded up; for example 5 XP gives 2 coins.
		long coins = (xp + 3L) / 4L; // Round
		if (coins <= 0L)
		{
			coins = 1L; // Safe minimum
		}

		// Register kill

		EnemyManager.KilledEnemy(stats, xp, coins);

		// Add exit portal if required

		if (spawnExit)
		{
			ExitPortal portal = Instantiate(GameManager.em.exitPortal);
			portal.transform.SetParent(transform.parent, false);
			portal.transform.localPosition = transform.localPosition;
			portal.transform.localRotation = transform.localRotation;
		}

		// Force layer so no wild targeting

		gameObject.layer = transform.parent.gameObject.layer;

		// Hide EnemyObject skin (not specific to targeting so should be done here)

		if (stats.build == UnitStats.Build.EnemyObject && enemySkin != null)
		{
			enemySkin.SetActive(false);
		}

		// Show rewards

		yield return rewardWait;
		healthBar.ShowHit(xp, DamageText.Type.XP);

		yield return rewardWait;
		healthBar.ShowHit(coins, DamageText.Type.Coins);

		// Wait end phase

		yield return deathWait;

		if (stats.build != UnitStats.Build.EnemyObject)
		{
			// Sink into ground

			while (transform.position.y > -4f)
			{
				transform.Translate(-Vector3.up * (Time.deltaTime * 2f));
				yield return null;
			}
		}

		// Wait for reward text to finish

		yield return null;

		// Destroy self at end

		Destroy(gameObject);
	}
}
