/*
 * Drives the load-game screen: on start it labels the save-slot buttons, applies the privacy
 * setting to analytics collection and starts a cloud connection. While connecting, the trash icon
 * and Facebook button are hidden and a sync icon spins. CloudDone ends the spinner and refreshes
 * labels. The Facebook button either logs out or forces a fresh connection through Facebook.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.Collections;
using Facebook.Unity;
using Firebase.Analytics;
using CodeStage.AntiCheat.ObscuredTypes;

public class LoadGameController : MonoBehaviour {
  public LoadGameBtn[] loadBtns;
  public RectTransform settingsPrefab;
  public RectTransform trashIcon;
  public RectTransform syncIcon;
  public GameObject facebookBtn;
  public Text facebookText;
  /// <summary>
  /// Set by ToggleFacebook so the next ConnectCloud run asks for Facebook, and cleared once a
  /// connection starts.
  /// </summary>
  bool forceFacebook;

  void Start() {
    UpdateBtnLabels();
    PrivacyController.CheckSettings();
    // Analytics collection is on only when the user is not treated as being in the EU.
    bool trackingUser = !PrivacyController.TreatAsEU();
    FirebaseAnalytics.SetAnalyticsCollectionEnabled(trackingUser);
    CloudManager.SetNotifyObj(gameObject);
    // Started by name because CloudDone stops it with StopCoroutine(string), which only stops
    // coroutines started by name.
    StartCoroutine("ConnectCloud");
  }

  void UpdateBtnLabels() {
    for (int i=0; i<loadBtns.Length; i++) {
      loadBtns[i].SetLabel(i+1);
    }
  }

  IEnumerator ConnectCloud() {
    trashIcon.gameObject.SetActive(false);
    facebookBtn.SetActive(false);
    yield return null;
    // When CloudConnect returns false, no spinner is shown and the trash icon and Facebook button
    // come back at once.
    if (CloudManager.CloudConnect(forceFacebook)) {
      forceFacebook = false;
      syncIcon.gameObject.SetActive(true);
      float startTime = Time.time;
      // This loop never exits, so only CloudDone stopping the coroutine ends it; the angle turns
      // 180 degrees per second, so at 2.5 seconds it is 450 % 360 = 90.
      while (true) {
        float angle = (Time.time - startTime) * 180f % 360f;
        syncIcon.localRotation = Quaternion.AngleAxis(angle, Vector3.back);
        yield return new WaitForSeconds(0.1f);
      }
    }
    trashIcon.gameObject.SetActive(true);
    ShowFacebookBtn();
  }

  void CloudDone() {
    StopCoroutine("ConnectCloud");
    UpdateBtnLabels();
    syncIcon.gameObject.SetActive(false);
    trashIcon.gameObject.SetActive(true);
    ShowFacebookBtn();
  }

  public void ShowFacebookBtn() {
    if (CloudManager.UsingFacebook()) {
      facebookText.text = "Logout Facebook";
    } else {
      facebookText.text = "Save your progress";
    }
    facebookBtn.SetActive(true);
  }

  public void ToggleFacebook() {
    if (CloudManager.UsingFacebook()) {
      CloudManager.FacebookLogout();
      ShowFacebookBtn();
    } else {
      forceFacebook = true;
      StartCoroutine("ConnectCloud");
    }
  }

  public void ShowPrivacy() {
    PrivacyController.ShowPolicy();
  }

  public void ShowSettings() {
    Instantiate(settingsPrefab);
  }

  public void ToggleTrash() {
    for(int i = 0; i < loadBtns.Length; i++) {
      loadBtns[i].ToggleTrash();
    }
  }
}
