/*
 * Runs a rolling hazard in two modes. A launcher clones itself every launchPeriod seconds after
 * launchStart. Each clone walks the path waypoints with a NavMeshAgent, then drops the agent and
 * sinks until it falls below y = -5, damaging any unit it touches.
 */
using UnityEngine;
using UnityEngine.AI;

//=========================================================================

public class RollingBallController : MonoBehaviour
{
	const float DAMAGE_FRACTION = 0.2f;

	public Transform[] path;
	public GameObject miniMapMarker;

	public bool launcher = true;
	public float launchStart = 5f;
	public float launchPeriod = 10f;

	NavMeshAgent nav;

	int nextPoint;
	Vector3 sinkVelocity;

	//-----------------------------------------------------

	void Start()
	{
		if (launcher)
		{
			StartCoroutine(Launcher());
		}
		else
		{
			miniMapMarker.SetActive(true);
			nav = gameObject.GetComponent<NavMeshAgent>();
			nav.enabled = true;
			nav.SetDestination(path[nextPoint].position);
		}
	}

	void Update()
	{
		if (launcher)
		{
			return;
		}
		if (!nav.enabled)
		{
			if (transform.position.y < -5f)
			{
				Destroy(gameObject);
				return;
			}
			transform.position += sinkVelocity * Time.deltaTime;
			return;
		}
		if (!nav.pathPending && nav.remainingDistance < 1f)
		{
			if (nextPoint + 1 < path.Length)
			{
				nextPoint ++;
				nav.SetDestination(path[nextPoint].position);
			}
			else
			{
				// Keeps the last travel velocity and adds a downward drift of 2 per second,
				// applied each frame above.
				sinkVelocity = nav.velocity + Vector3.down * 2f;
				nav.enabled = false;
			}
		}
	}

	void OnTriggerEnter(Collider col)
	{
		UnitController unit = col.gameObject.GetComponent<UnitController>();
		if (unit == null)
		{
			return;
		}
		// Damage scales with the victim's own max health: 1000 max health gives an average of 200,
		// rolled between 160 and 240.
		float averageDmg = unit.stats.maxHealth * DAMAGE_FRACTION;
		UnitStats.Attack attack = new UnitStats.Attack();
		attack.minDamage = (long)Mathf.Round(averageDmg * 0.8f);
		attack.maxDamage = (long)Mathf.Round(averageDmg * 1.2f);
		unit.TakeHit(null, attack);
	}
	
	System.Collections.IEnumerator Launcher()
	{
		if (launchStart > 0f)
		{
			yield return new WaitForSeconds(launchStart);
		}
		while (true)
		{
			RollingBallController ball = Instantiate(this,
				transform.position, transform.rotation);
			// Set right after Instantiate and before the clone's Start runs, so the clone takes
			// the rolling branch instead of launching clones of its own.
			ball.launcher = false;
			ball.transform.SetParent(transform.parent);
			yield return new WaitForSeconds(launchPeriod);
		}
	}
}
