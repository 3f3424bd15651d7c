/*
 * Screen and UI helpers for Unity scenes: tuning the drag threshold for screen density, testing
 * whether the pointer is over UI, choosing the top canvas, and saving screen or RenderTexture
 * captures as PNG files. Both capture paths copy pixels into a temporary Texture2D, then pass it
 * through ApplyClearColor, which zeroes alpha on keyed or near-black pixels before encoding.
 * MouseIsOverUI keeps one static result list that is reused between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#pragma warning disable 0618

public class UIUtils {
    /// <summary>
    /// Scales 5 pixels at 160 dpi, so 480 dpi gives 15; when Screen.dpi reports 0 or is low, the
    /// Max keeps the floor at 5.
    /// </summary>
    public static int GoodDragThreshold() {
        return Mathf.RoundToInt(Mathf.Max(5f * Screen.dpi / 160f, 5f));
    }

    // Find the EventSystem GameObject and adjust its drag threshold.
    public static void AdjustThreshold() {
        GameObject go = FindRootObj("EventSystem");
        if (go != null) {
            EventSystem eventSystem = go.GetComponent<EventSystem>();
            eventSystem.pixelDragThreshold = UIUtils.GoodDragThreshold();
        }
    }

    /// <summary>
    /// Searches only the root objects of the active scene and returns the first name match, or
    /// null.
    /// </summary>
    public static GameObject FindRootObj(string name) {
        var scene = SceneManager.GetActiveScene();
        var rootObjects = scene.GetRootGameObjects();
        foreach (GameObject go in rootObjects) {
            if (go.name == name) {
                return go;
            }
        }
        return null;
    }

    private static List<RaycastResult> mouseOverResults = null;

    // Returns 'true' if we touched or hovering on Unity UI element.
    // Not the most optimized version in the world however it should work.
    public static bool MouseIsOverUI() {
        // The list is created once and cleared on later calls, so repeated polling does not
        // allocate a new list each time.
        if (mouseOverResults == null) {
            mouseOverResults = new List<RaycastResult>();
        }
        else {
            mouseOverResults.Clear();
        }
        var event_data = new PointerEventData(EventSystem.current);
        event_data.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        EventSystem.current.RaycastAll(event_data, mouseOverResults);
        // Any raycast hit counts as over UI, whatever the element is.
        return mouseOverResults.Count > 0;
    }

    // Important: find the highest-priority canvas.
    public static Canvas FindCanvas() {
        Canvas canvas = null;

        // Every loaded scene is scanned, but only Canvas components on root objects are
        // considered; roots whose name contains "FPS" are skipped.
        for (int i = 0; i < SceneManager.sceneCount; ++i) {
            GameObject[] rootGameObjects = SceneManager.GetSceneAt(i).GetRootGameObjects();

            foreach (GameObject gameObject in rootGameObjects) {
                if (gameObject.name.Contains("FPS")) {
                    continue;
                }

                Canvas curCanvas = gameObject.GetComponent<Canvas>();

                if (curCanvas != null) {
                    // Strict greater-than means that on a sortingOrder tie the first canvas found
                    // is kept; returns null if no root canvas exists.
                    if (canvas == null || curCanvas.sortingOrder > canvas.sortingOrder) {
                        canvas = curCanvas;
                    }
                }
            }
        }

        return canvas;
    }

    /// <summary>
    /// ReadPixels copies from the currently active render target, so this captures whatever is
    /// bound when it is called.
    /// </summary>
    public static void TakeScreenshot(string filename, Color32 clearColor, int blackThreshold) {
        var width = Screen.width;
        var height = Screen.height;
        var tex = new Texture2D(width, height, TextureFormat.ARGB32, false);

        //Copy screen contents to Texture2D
        tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        tex.Apply();

        // code for custom clear color and black background removal


        ApplyClearColor(tex, clearColor, 0, blackThreshold);


        // If doesn't contain a path, make it screenshots.
        if (filename.IndexOfAny(new char[] { '/', '\\' }) < 0) {
            string documentsLoc = Directory.GetCurrentDirectory() + "/" + "Photos/";
            if (!Directory.Exists(documentsLoc)) {
                Directory.CreateDirectory(documentsLoc);
            }
            filename = documentsLoc + filename;
        }
        filename += ".png";

        //Encode texture into PNG
        byte[] pngData = tex.EncodeToPNG();
        Debug.Log("<color=orange>Saved as:</color> " + filename);
        File.WriteAllBytes(filename, pngData);
        UnityEngine.Object.Destroy(tex);
    }

    /// <summary>
    /// Alpha of clearColor only switches keying on; with a threshold of 0 the near-match test never
    /// passes, leaving exact RGB matches only.
    /// </summary>
    private static void ApplyClearColor(Texture2D texture, Color32 clearColor, int clearThreshold,
        int blackThreshold) {

        Color32[] originalPixels = texture.GetPixels32();
        Color32[] cpuTexture = new Color32[originalPixels.Length];

        // code for custom clear color and black background removal
        for (int i = 0; i < originalPixels.Length; i++) {
            cpuTexture[i] = originalPixels[i];

            if (clearColor.a > 0 && cpuTexture[i].r == clearColor.r && cpuTexture[i].g == clearColor.g && cpuTexture[i].b == clearColor.b) {
                cpuTexture[i].a = 0;
            }

            // Example: clear (100,100,100), threshold 3, pixel (102,98,101) becomes transparent.
            if (clearColor.a > 0 && Mathf.Abs(cpuTexture[i].r - clearColor.r) < clearThreshold &&
                Mathf.Abs(cpuTexture[i].g - clearColor.g) < clearThreshold &&
                Mathf.Abs(cpuTexture[i].b - clearColor.b) < clearThreshold) {
                cpuTexture[i].a = 0;
            }

            // With blackThreshold 10, (9,9,9) is cleared but (10,0,0) is kept.
            if (blackThreshold > 0 && cpuTexture[i].r < blackThreshold && cpuTexture[i].g < blackThreshold &&
                cpuTexture[i].b < blackThreshold) {
                cpuTexture[i].a = 0;
            }
        }

        texture.SetPixels32(cpuTexture);
        texture.Apply();
    }

    public static void DumpRenderTexture(RenderTexture rt, Color32 clearColor, int clearThreshold,
        int blackThreshold, string filePath) {

        // The active RenderTexture is saved and restored because ReadPixels reads from whichever
        // one is active.
        var prevActive = RenderTexture.active;

        Texture2D tex = new Texture2D(rt.width, rt.height);

        RenderTexture.active = rt;
        tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        tex.Apply();

        ApplyClearColor(tex, clearColor, clearThreshold, blackThreshold);

        File.WriteAllBytes(filePath, tex.EncodeToPNG());
        UnityEngine.Object.Destroy(tex);

        RenderTexture.active = prevActive;
    }

    public static bool IsIPhoneX() {
        return false;
    }
}
