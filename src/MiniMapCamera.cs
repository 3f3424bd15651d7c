using UnityEngine;

public class MiniMapCamera : MonoBehaviour {
    private Camera mapCamera;

    // Use this for initialization
    void Start () {
        mapCamera = GetComponent<Camera>();
    }
	
	// Update is called once per frame
	void Update () {
        // Assigns only on change, so the camera state is not written every frame.
        if (mapCamera.enabled != GameManager.showMiniMap)
        {
            mapCamera.enabled = GameManager.showMiniMap;
        }
    }
}
