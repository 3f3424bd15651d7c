/*
 * Ends a campaign scene when a collider tagged Player enters this trigger. It either messages a
 * listener registered through SetMsgListener or, when none is set, has the current player finish
 * at the portal's position. When both best stage and wave are zero, it also shows a tutorial hint.
 */
using UnityEngine;

public class ExitPortal : MonoBehaviour {
    private GameObject msgObj;
    private string msgMethod;

    void Start() {
        if ((int) AchManager.bestCampStage == 0 && (int) AchManager.bestCampWave == 0) {
            GameManager.ts.Show(TutorialTextBox.Position.Low, "Click on the end portal to\nend this campaign scene.", true);
        }
    }

    public void SetMsgListener(GameObject msgObj, string msgMethod) {
        this.msgObj = msgObj;
        this.msgMethod = msgMethod;
    }

    void OnTriggerEnter(Collider col) {
        if (col.tag == "Player") {
            // A set listener replaces the teleport, so with msgObj set and msgMethod null,
            // entering does nothing.
            if (msgObj != null) {
                if (msgMethod != null) {
                    msgObj.SendMessage(msgMethod, SendMessageOptions.DontRequireReceiver);
                }
            }
            else {
                PlayerController pc = PlayerManager.current;
                if (pc != null) {
                    pc.TeleportFinish(transform.position);
                }
            }
        }
    }
}
