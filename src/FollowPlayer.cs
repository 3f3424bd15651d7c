/*
 * Moves this object each late frame to the current player's position plus offset, optionally
 * holding height at offset.y. It snaps there on the first frame, then eases by Lerp. When the main
 * camera is its child, the audio listener moves here.
 */
using UnityEngine;

public class FollowPlayer : MonoBehaviour {

	public Vector3 offset;
	public bool fixedY;
	public float smoothing;

	private bool immediate = true;

	void Start() {
		if (Camera.main.transform.parent == transform) {
			gameObject.AddComponent<AudioListener>();
			Camera.main.GetComponent<AudioListener>().enabled = false;
		}
	}
	
	void LateUpdate() {
		PlayerController player = PlayerManager.current;
		if (player != null) {
			Vector3 targetPos = player.transform.position + offset;
			if (fixedY) {
				targetPos.y = offset.y;
			}
			transform.position = smoothing <= 0 || immediate ? targetPos : Vector3.Lerp(transform.position, targetPos, smoothing * Time.deltaTime);
			immediate = false;
		}
	}
}
