/*
 * Sets up a timed labyrinth run: Awake turns the camera a random number of quarter turns, and
 * Start places the exit on a random grid cell and keeps or removes blockages and chests at random.
 * Chest levels come from the player's stage progress. Coroutines then give the player a pickaxe
 * once their hand exists and count down 120 seconds before forcing an exit; HitBlock wears down
 * the blockages that remain.
 */
using System.Collections;
using UnityEngine;
using UMA;

public class LabyrinthController : MonoBehaviour
{
  private const int maxSecs = 120;
  /// <summary>
  /// Chances out of 100: a blockage is kept, a chest is kept, and a kept chest becomes a big keyed
  /// chest.
  /// </summary>
  private const int blockPercent = 60;
  private const int chestPercent = 40;
  private const int bigChestPercent = 50;

  public static LabyrinthController inst = null;

  public SwitchController pickaxePrefab;

  void Awake()
  {
    inst = this;
    GameManager.stageType = GameManager.StageType.Labyrinth;
    GameManager.cameraDir = Quaternion.AngleAxis(Random.Range(0, 4) * 90, Vector3.up);
  }

  void Start()
  {
    UIUtils.AdjustThreshold();
    Transform map = UIUtils.FindRootObj("Map").transform;
    int x = Random.Range(5, 15);
    int z = Random.Range(5, 15);
    Transform endPoint = map.Find("EndPoint");
    // Cells are 4 units apart and centred on 50, so x = 5 puts the exit at 32 and x = 14 at 68.
    endPoint.localPosition = new Vector3(50 + 4 * (x - 9.5f), 1, 50 + 4 * (z - 9.5f));
    EndSpawn endSpawn = endPoint.GetComponent<EndSpawn>();
    endSpawn.AdjustCamera();
    Transform blockages = map.Find("Walls").Find("Blockages");
    UnitStats stats = new UnitStats(UnitStats.Build.SwitchObj, UnitType.LabyrinthBlock, 1, MissileManager.MissileType.None);
    for (int i=0; i<blockages.childCount; i++)
    {
      SwitchController blockage = blockages.GetChild(i).GetComponent<SwitchController>();
      if (blockage == null)
        continue;
      // Kept blockages share one stats object and get a random yaw.
      if (Random.Range(0, 100) >= blockPercent)
        Destroy(blockage.gameObject);
      else
      {
        blockage.transform.localRotation = Quaternion.AngleAxis(Random.Range(-180f, 180f), Vector3.up);
        blockage.stats = stats;
        blockage.health = stats.maxHealth;
      }
    }
    int stage = Mathf.Clamp(AchManager.DoneStages(), 1, 12);
    // Stage progress is clamped to 1..12 so the row index stays in range.
    int treaLevel = EnemyInfo.stageLevels[stage - 1, (int)EnemyInfo.StageData.MaxLevel];
    Transform chests = map.Find("Chests");
    for (int i=0; i<chests.childCount; i++)
    {
      Transform chest = chests.GetChild(i);
      // Varies the level by about a fifth either way. For example, a treasure level of 50 gives 40
      // to 60, clamped to 1..250.
      int level = Mathf.Clamp(treaLevel + Random.Range(-treaLevel / 5, treaLevel / 5 + 1), 1, 250);
      // Chests within 10 units of the exit are always removed; half of the rest are swapped for
      // keyed chests.
      if (Random.Range(0, 100) >= chestPercent || (chest.localPosition - endPoint.localPosition).magnitude < 10)
        Destroy(chest.gameObject);
      else if (Random.Range(0, 100) < bigChestPercent)
      {
        TreasureController newChest = TreasureManager.SpawnTreasure(chest.position, chest.rotation, level);
        newChest.needsKey = true;
        Destroy(chest.gameObject);
      }
      else
        chest.GetComponent<TreasureController>().level = level;
    }
    QuestManager.UpdateQuests(QuestManager.Type.Labyrinth, 1);
    StartCoroutine(AddPickAxe(map));
    StartCoroutine(UpdateTime());
  }

  IEnumerator AddPickAxe(Transform map)
  {
    bool added = false;
    while (!added)
    {
      // Checks each frame until the player and the right hand needed to hold the pickaxe exist.
      yield return null;
      PlayerController player = PlayerManager.current;
      if (player == null || player.umaMaker == null || player.umaMaker.rightHand == null)
        continue;
      SwitchController pickaxe = Instantiate(pickaxePrefab);
      player.SetCarryUnit(pickaxe);
      added = true;
    }
  }

  IEnumerator UpdateTime()
  {
    WaitForSeconds updateWait = new WaitForSeconds(1f);
    HudController.inst.ShowTimeProgress(maxSecs, maxSecs);
    int remainSecs = maxSecs;
    while (remainSecs > 0)
    {
      yield return updateWait;
      remainSecs--;
      HudController.inst.ShowTimeProgress(remainSecs, maxSecs);
    }
    PlayerController player = PlayerManager.current;
    player.StopMove();
    player.AnimUpdate();
    HudController.inst.ExitScene();
  }

  public void HitBlock(SwitchController block)
  {
    // Removes a third of max health per hit, using integer division: with a max of 10, each hit
    // removes 3, so the fourth hit breaks it.
    block.health -= block.stats.maxHealth / 3;
    GameManager.sm.PlaySound(SoundManager.Sound.PlayerMelee);
    if (block.health <= 0)
    {
      PlayerManager.current.SetTarget(null);
      Destroy(block.gameObject);
    }
  }
}
