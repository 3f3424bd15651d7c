/*
 * Runs a timed damage test against enemies given PIG_HEALTH as maximum health. OnEnable points the
 * camera, spawns and starts the player, places numEnemies enemies in a row and starts MonitorDPS.
 * The monitor counts down FIGHT_TIME seconds. Each second it reports damage, measured as
 * PIG_HEALTH minus each enemy's current health and summed, divided by the seconds elapsed, and at
 * the end it removes the enemies. OnDisable stops the monitor and removes them too; RemoveEnemies
 * nulls enemyList, so a second call does nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CheatFightController : MonoBehaviour
{
	private const long PIG_HEALTH = 1000000000000;		// One trillion
	private const int FIGHT_TIME = 60;

	public static int numEnemies = 1;

	public CameraRig cameraRig;
	public EnemyController pigPrefab;
	public Material platformTop;
	public Texture platformTexture;
	public Text timeReport;
	public Text dpsReport;

	private EnemyController[] enemyList;

	void OnEnable()
	{
		cameraRig.SetFirst();

		platformTop.mainTexture = platformTexture;

		PlayerManager.InitStats();
		PlayerController player = GameManager.pm.SpawnPlayer(new Vector3(0, 0, 40), Quaternion.identity);
		player.StartPlaying();

		UnitStats stats = new UnitStats(UnitStats.Build.PhysTank, UnitType.Tauren, 1, MissileManager.MissileType.None);
		stats.maxHealth = PIG_HEALTH;

		// Enemies left from an earlier run are destroyed before the list is rebuilt.
		RemoveEnemies();

		enemyList = new EnemyController[numEnemies];
		for (int n = 0; n < numEnemies; n++)
		{
			// Centres the row on x = 0 with two units of spacing: three enemies stand at -2, 0 and
			// 2.
			Vector3 pos = new Vector3(n * 2 - numEnemies + 1, 0, 50);
			Quaternion rot = Quaternion.AngleAxis(180, Vector3.up);
			EnemyController pig = Instantiate<EnemyController>(pigPrefab, pos, rot);
			pig.gameObject.SetActive(true);
			// Passing false keeps pos as the local position under the prefab's parent.
			pig.transform.SetParent(pigPrefab.transform.parent, false);
			pig.stats = stats;
			pig.alwaysAgro = true;
			pig.SetScale(1.0f, 3.0f);
			pig.StartPlaying();
			enemyList[n] = pig;
		}

		StartCoroutine("MonitorDPS");
	}

	void OnDisable()
	{
		StopCoroutine("MonitorDPS");
		RemoveEnemies();
	}

	void RemoveEnemies()
	{
		if (enemyList == null)
		{
			return;
		}
		for (int n = 0; n < enemyList.Length; n++)
		{
			EnemyController enemy = enemyList[n];
			if (enemy != null)
			{
				GameObject.Destroy(enemy.gameObject);
			}
		}
		enemyList = null;
	}

	IEnumerator MonitorDPS()
	{
		int countdown = FIGHT_TIME;
		dpsReport.transform.parent.gameObject.SetActive(false);
		timeReport.transform.parent.gameObject.SetActive(true);
		while (countdown > 0)
		{
			timeReport.text = FormatNum.FormatSecs(countdown, 60);
			yield return new WaitForSeconds(1);
			countdown--;
			// Elapsed seconds are at least 1 after the first wait, so the division below never
			// divides by zero.
			int period = FIGHT_TIME - countdown;
			float damage = 0;
			for (int n = 0; n < enemyList.Length; n++)
			{
				damage += PIG_HEALTH - enemyList[n].health;
			}
			dpsReport.text = "DPS: " + FormatNum.Format(damage / period);
			dpsReport.transform.parent.gameObject.SetActive(true);
		}
		RemoveEnemies();
		timeReport.transform.parent.gameObject.SetActive(false);
	}
}
