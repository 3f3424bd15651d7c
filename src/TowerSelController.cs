/*
 * Builds the tower map: a zigzag of stage buttons joined by lines, up to twelve of them and no
 * more than the current stage. Clicking a stage fills a menu with its reachable floor buttons;
 * clicking a floor maps it to a stage and wave and loads the tower floor scene. Floors 1 to 70
 * make stages 1 to 7 of ten waves, higher floors stages from 8 on with six waves each.
 */
using UnityEngine;
using System.Collections.Generic;

public class TowerSelController : MonoBehaviour {
  public const int MAX_FLOOR_NUM = 100;

  public const int LOWER_STAGE_WAVES = 10;
  public const int HIGHER_STAGE_WAVES = 6;

  public RectTransform stageButtons;
  public RectTransform stageLines;
  public TowerStage stagePrefab;
  public BattleLine linePrefab;
  public GameObject floorMenu;
  public RectTransform floorList;
  public UnityEngine.UI.Text floorListTitle;
  public TowerFloor floorPrefab;
  List<TowerFloor> floorBtns = new List<TowerFloor>();

  void Start() {
    UIUtils.AdjustThreshold();
    AddPath();
    CheckTutorial();
  }

  void AddPath() {
    // SetFloor must run first, because the loop below stops at the GameManager.stage it sets.
    int maxFloor = Mathf.Min(AchManager.bestTowerFloor + 1, MAX_FLOOR_NUM);
    SetFloor(maxFloor);
    Vector3 prevPos = Vector3.zero;
    for (int i=0; i<12 && i<GameManager.stage; i++) {
      // Odd buttons sit right, even left, rising 40 units each; the twelfth is placed at the top
      // centre.
      Vector3 pos = new Vector3(i%2 == 1 ? 190 : -150, 40*i - 230, 0);
      if (i == 11) {
        pos = new Vector3(40, 250, 0);
      }
      if (i > 0) {
        BattleLine ln = Instantiate(linePrefab);
        ln.transform.SetParent(stageLines, false);
        ln.Init(prevPos, pos, true);
      }
      TowerStage st = Instantiate(stagePrefab);
      st.transform.SetParent(stageButtons, false);
      st.Init(i+1, pos);
      prevPos = pos;
    }
  }

  void CheckTutorial() {
    if (TutorialSystem.IsReady(TutorialSystem.ID.TheTower)) {
      GameManager.ts.Show(TutorialTextBox.Position.Middle,
                          "Click on the floor you wish\nto attempt to complete.", true);
    }
  }

  public void SideBarMenuClose() {
    CheckTutorial();
  }

  public void StageClick(int stage) {
    floorListTitle.text = GameManager.STAGE_NAMES[stage-1] + " Floors";
    for (int i=0; i<floorBtns.Count; i++) {
      Destroy(floorBtns[i].gameObject);
    }
    floorBtns.Clear();
    int numWaves = stage <= 7 ? LOWER_STAGE_WAVES : HIGHER_STAGE_WAVES;
    // First floor of the stage: stage 3 gives 21, stage 8 gives 71.
    int stageStart = stage <= 7 ?
        (stage - 1) * LOWER_STAGE_WAVES + 1 :
        (stage - 8) * HIGHER_STAGE_WAVES +
            7 * LOWER_STAGE_WAVES + 1;
    // The list is sized to 60 + 50 per wave, e.g. 560 for ten waves, and centred so rows fit 50
    // apart.
    floorList.offsetMin = new Vector2(floorList.offsetMin.x, -30 - 25*numWaves);
    floorList.offsetMax = new Vector2(floorList.offsetMax.x,  30 + 25*numWaves);
    for (int i=0; i<numWaves; i++) {
      int floor = stageStart + i;
      // Floors beyond one past the best floor reached are not listed.
      if (floor > AchManager.bestTowerFloor + 1) {
        break;
      }
      Vector3 pos = new Vector3(0, 6 - 25 * numWaves + 50 * i, 0);
      TowerFloor tf = Instantiate(floorPrefab);
      tf.transform.SetParent(floorList, false);
      tf.Init(floor, pos);
      floorBtns.Add(tf);
    }
    floorMenu.SetActive(true);
  }

  public void FloorClick(int floorNum) {
    GameManager.stageType = GameManager.StageType.Tower;
    SetFloor(floorNum);
    GameManager.cameraDir = Quaternion.identity;
    // Uses the stage that SetFloor has just set.
    GameManager.SelectStageMusic(GameManager.stage);
    GameManager.LoadScene("TowerFloor", false);
  }

  public static void SetFloor(int floorNum) {
    int numLowerFloors = LOWER_STAGE_WAVES * 7;
    if (floorNum <= numLowerFloors) {
      GameManager.stage = (floorNum-1) / LOWER_STAGE_WAVES + 1;
      GameManager.wave = (floorNum-1) % LOWER_STAGE_WAVES + 1;
    } else {
      // Floor 75 gives stage (75 - 70 - 1) / 6 + 8 = 8 and wave 4 % 6 + 1 = 5; floor 70 gives
      // stage 7, wave 10.
      GameManager.stage = (floorNum-numLowerFloors-1) / HIGHER_STAGE_WAVES + 8;
      GameManager.wave = (floorNum-numLowerFloors-1) % HIGHER_STAGE_WAVES + 1;
    }
    GameManager.mapNum = 1;
    GameManager.towerFloor = floorNum;
  }

  public static int StageWaves() {
    return GameManager.stage <= 7 ? LOWER_STAGE_WAVES : HIGHER_STAGE_WAVES;
  }

  public void CloseMenu() {
    floorMenu.SetActive(false);
    CheckTutorial();
  }

  public void ExitTower() {
    GameManager.LoadScene("MainTown", true);
  }
}
