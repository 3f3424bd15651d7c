using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MessageBoxController : MonoBehaviour {
    public Text titleText;
    public TextMeshProUGUI msgText;

    // Optional.
    public Text timeText;
    public Text[] btnText;  // should be 3 elements
    public Image askCheck;
    public Sprite checkOn;
    public Sprite checkOff;

    private GameObject msgGameObj = null;
    private string msgMethod1 = null;
    private string msgMethod2 = null;
    private string msgMethod3 = null;
    private string textMethod = null;

    // The confirmation option for the optional "ask me" toggle,
    //    or -1 if none.
    private int askOptNum = -1;

    // When the corresp. button is pressed, if keepDialog is true,
    //    don't immediately destroy the dialog box.
    private bool keepDialog1 = false;
    private bool keepDialog2 = false;

    public void SetMessage(string title, string msg) {
        titleText.text = title;
        msgText.text = msg;
    }

    /// <summary>
    /// Zero or negative hides the countdown; timeText must be assigned even though it is optional.
    /// </summary>
    public void ShowTime(long secs) {
        if (secs > 0) {
            timeText.text = FormatNum.FormatSecs(secs, 7200);
            if (!timeText.gameObject.activeSelf) {
                timeText.gameObject.SetActive(true);
            }
        } else {
            if (timeText.gameObject.activeSelf) {
                timeText.gameObject.SetActive(false);
            }
        }
    }

    // Optional.
    public void SetMsgObj(GameObject msgObj) {
        msgGameObj = msgObj;
    }

    // Can have at most 2 buttons (other than "close").
    //    "keep": press won't immediately close the dialog.
    public void AddButton(string label, string method, bool keep=false) {
        if(msgMethod1 == null) {
            msgMethod1 = method;
            keepDialog1 = keep;
            btnText[0].text = label;
            btnText[0].transform.parent.gameObject.SetActive(true);
            // First added button hides slot 1 until a second AddButton shows it; slot 2 (close) is
            // shown alongside. Calls beyond two are ignored.
            btnText[1].transform.parent.gameObject.SetActive(false);
            btnText[2].transform.parent.gameObject.SetActive(true);
        } else if(msgMethod2 == null) {
            msgMethod2 = method;
            keepDialog2 = keep;
            btnText[1].text = label;
            btnText[1].transform.parent.gameObject.SetActive(true);
        }
    }

    // Returns number of active buttons on the bottom.
    public int NumButtons() {
        // Counts by the buttons' parent objects being active, so it relies on AddButton's
        // show/hide pattern.
        int num = 0;
        for(int i=0; i<btnText.Length; i++) {
            if(btnText[i].transform.parent.gameObject.activeSelf) {
                num++;
            }
        }
        return num;
    }

    // Sets the optional "don't ask me again" behavior.  The option
    //    determines which MessageBox is suppressed (not currently
    //    displayed if confirmations[opt] is false).
    public void SetAskOption(GameManager.ConfirmOption opt) {
        askOptNum = (int) opt;
        bool check = GameManager.confirmations[askOptNum];
        // The stored flag means "still confirm", so true shows the unchecked sprite for "don't ask
        // me again".
        askCheck.sprite = (check ? checkOff : checkOn);
        askCheck.transform.parent.gameObject.SetActive(true);
    }

    // The user toggled the "Don't ask me again" option.
    public void ToggleAskOption() {
        // Requires SetAskOption to have run first; with askOptNum at -1 the index is out of range.
        bool check = !GameManager.confirmations[askOptNum];
        GameManager.confirmations[askOptNum] = check;
        GameManager.SaveOptions();
        askCheck.sprite = (check ? checkOff : checkOn);
    }

    public void SetClose(string label, string method = null) {
        if(msgMethod1 == null) {
            // With no action button added, slot 1 is the only bottom button besides slot 0, so
            // close takes it and its handler goes in msgMethod2; after AddButton, close moves to
            // slot 2 and msgMethod3.
            btnText[1].text = label;   // yes, [1] NOT [2]
            msgMethod2 = method;
        } else {
            btnText[2].text = label;
            msgMethod3 = method;
        }
    }

    public void SetTextClick(string method) {
        textMethod = method;
    }

    public void TextPressed() {
        GameObject recv = (msgGameObj != null ? msgGameObj : gameObject);
        if(textMethod != null) {
            recv.SendMessageUpwards(textMethod);
        }
    }

    public void ButtonPressed(int num) {
        // Messages go to the chosen receiver or, failing that, this dialog, and SendMessageUpwards
        // also tries its parents.
        GameObject recv = (msgGameObj != null ? msgGameObj : gameObject);
        if(num == 1 && msgMethod1 != null) {
            recv.SendMessageUpwards(msgMethod1);
            // A kept dialog stays open; every other press, including an unknown num or unset
            // handler, falls through and destroys it.
            if(keepDialog1) return;
        }
        if(num == 2 && msgMethod2 != null) {
            recv.SendMessageUpwards(msgMethod2);
            if(keepDialog2) return;
        }
        if(num == 3 && msgMethod3 != null) {
            recv.SendMessageUpwards(msgMethod3);
        }
        Destroy(gameObject);
    }
}
