/*
 * Runs the startup scene: it loads the LoadGameAddOn scene additively in the background while
 * showing a smoothed progress bar. Meanwhile four dragons, each with a shuffled skin, fly back and
 * forth between left and right. A static flag hides the progress view when the scene is entered
 * again after a finished load.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

public class StartupController : MonoBehaviour {
  private static Locn[] startPos = new Locn[] {
    Locn.Left, Locn.Mid, Locn.Mid, Locn.Right
  };

  private static Locn[] startDir = new Locn[] {
    Locn.Right, Locn.Left, Locn.Right, Locn.Left
  };

  private const int NUM_DRAGONS = 4;
  private const float DRAGON_SPEED = 6f;
  private const float DRAGON_TURN = Mathf.PI / 5f;

  private enum Locn { Left, Mid, Right }

  public GameObject progressView;
  public Image progressBar;
  public Text progressText;
  public Transform dragonPrefab;
  public Material[] dragonSkins;

  Material[] randomSkins;
  Dragon[] dragonList = new Dragon[NUM_DRAGONS];
  /// <summary>
  /// Static, so it survives scene reloads and a later visit starts with the progress view hidden.
  /// </summary>
  static bool haveLoaded = false;

  void Start() {
    ObscuredInt.SetNewCryptoKey(44444);
    ObscuredLong.SetNewCryptoKey(777777);
    if (haveLoaded) {
      progressView.SetActive(false);
    }
    int len = dragonSkins.Length;
    randomSkins = new Material[len];
    for (int i=0; i<len; i++) {
      randomSkins[i] = dragonSkins[i];
    }
    // Each slot swaps with a random slot; dragonSkins needs at least NUM_DRAGONS entries, since
    // Update indexes randomSkins by dragon number.
    for (int i=0; i<len; i++) {
      Material rndTmp = randomSkins[i];
      int rnd = Random.Range(0, len);
      randomSkins[i] = randomSkins[rnd];
      randomSkins[rnd] = rndTmp;
    }
    StartCoroutine(DoAsyncLoad());
  }

  void Update() {
    float deltaTime = Time.deltaTime;
    for (int i=0; i<NUM_DRAGONS; i++) {
      if (dragonList[i] == null) {
        dragonList[i] = new Dragon(dragonPrefab, randomSkins[i], i);
        // Only one dragon is created per frame, so the four appear on successive frames.
        break;
      } else {
        dragonList[i].Move(deltaTime);
      }
    }
  }

  public class Dragon {
    Transform tr;
    int idx;
    Vector3 pos;
    Vector3 dir;
    Vector3 target;

    public Dragon(Transform dragonPrefab, Material skin, int idx) {
      this.idx = idx;
      pos = RandomPos(startPos[idx]);
      target = RandomPos(startDir[idx]);
      dir = target.x < pos.x ? Vector3.left : Vector3.right;
      tr = Instantiate(dragonPrefab, pos, Quaternion.LookRotation(dir));
      // With worldPositionStays false, pos acts as a local position, which matches Move setting
      // localPosition.
      tr.SetParent(dragonPrefab.parent, false);
      tr.Find("Dragon").GetComponent<Renderer>().material = skin;
      tr.gameObject.SetActive(true);
    }

    public void Move(float dt) {
      // Within one unit of the target, a new target is picked on the side opposite the old
      // target's x sign.
      if ((target - pos).sqrMagnitude < 1f) {
        target = RandomPos(target.x < 0 ? Locn.Right : Locn.Left);
      }
      dir = Vector3.RotateTowards(dir, target - pos, DRAGON_TURN*dt, 0).normalized;
      pos += dir * (DRAGON_SPEED*dt);
      tr.localPosition = pos;
      tr.localRotation = Quaternion.LookRotation(dir);
    }

    Vector3 RandomPos(Locn locn) {
      // Left gives x in -50..10, Mid -20..20, Right 10..50; each dragon flies at its own height,
      // e.g. dragon 2 at y = 25.
      float x = ((int)locn - 1) * 30 + Random.Range(-20f, 20f);
      float y = 5 + idx*10;
      float z = 30 + idx*10 + Random.Range(-20f, 20f);
      return new Vector3(x,y,z);
    }
  }

  IEnumerator DoAsyncLoad() {
    yield return null;
    yield return new WaitForSeconds(0.1f);
    Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;
    AsyncOperation async = SceneManager.LoadSceneAsync("LoadGameAddOn", LoadSceneMode.Additive);
    async.allowSceneActivation = true;
    float progress = 0;
    while (!async.isDone) {
      // Below 0.899 the bar closes at least 1% of the remaining gap per tick (0.5 gives 0.505),
      // above it 10% (0.9 gives 0.91), and never more than 0.05 per tick.
      float minProgress = 1 - (1-progress) * (progress < 0.899f ? 0.99f : 0.90f);
      progress = Mathf.Clamp(async.progress, minProgress, progress + 0.05f);
      // Capped at 0.99 so the bar never reads 100% while loading is unfinished.
      progress = Mathf.Clamp(progress, 0, 0.99f);
      progressBar.fillAmount = progress;
      progressText.text = Mathf.RoundToInt(progress*100).ToString() + "%";
      yield return new WaitForSeconds(0.1f);
    }
    progressView.SetActive(false);
    haveLoaded = true;
  }
}
