/*
 * Spawns a pickup unit at this point after a respawn delay. While the item exists, a switch
 * pickup's value is rerolled every changeDelay seconds, as long as the player stays away. A
 * negative nextSpawn means no timer is running; a new one starts when the item is gone and
 * respawnDelay is not negative.
 */
using UnityEngine;

public class PickUpSpawn : MonoBehaviour {

	public Transform pickUpMarker;
	public UnitType pickUp;
	public float respawnDelay;
	public float changeDelay;
	
	private UnitController spawnItem;
	/// <summary>
	/// Because it starts at zero, the first item spawns on the first Update without any delay.
	/// </summary>
	private float nextSpawn;
	private float lastChange;
	private float PLAYER_CLOSE = 4;
	
	void Start() {
		if (pickUpMarker != null) {
			pickUpMarker.gameObject.SetActive(false);
		}
	}

	void Update() {
		if (pickUp != UnitType.UNDEFINED) {
			if (spawnItem == null) {
				CheckSpawn();
			} else {
				CheckChange();
			}
		}
	}
	
	private void CheckSpawn() {
		if (nextSpawn < 0 && respawnDelay >= 0) {
			nextSpawn = Time.time + respawnDelay;
		}
		if (nextSpawn < 0 || Time.time < nextSpawn) {
			return;
		}
		Quaternion randomRotation = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up);
		spawnItem = EnemyManager.SpawnUnitObj(transform, UnitStats.Build.PickUpObj, pickUp, Vector3.zero, randomRotation);
		nextSpawn = -1;
		RandomSwitch();
	}
	
	public int switchNumVals = 2;
	
	private void CheckChange() {
		if (changeDelay <= 0 || Time.time < lastChange + changeDelay) {
			return;
		}
		if (spawnItem.transform.parent != transform) {
			// wait until the unit is done migrating to it's grid space
			return;
		}
		// A nearby player restarts the change timer, so the value never flips while they are
		// within 4 units.
		if ((PlayerManager.current.transform.position - transform.position).magnitude <= PLAYER_CLOSE) {
			lastChange = Time.time;
			return;
		}
		RandomSwitch();
	}
	
	private void RandomSwitch() {
		if (spawnItem is SwitchController) {
			SwitchController sw = spawnItem as SwitchController;
			sw.numVals = switchNumVals;
			sw.Value = Random.Range(0, sw.numVals);
		}
		lastChange = Time.time;
	}
}
