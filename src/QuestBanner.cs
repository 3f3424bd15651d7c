/*
 * Fades a quest title in, holds it and fades it out over three real-time seconds, then destroys
 * the banner.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class QuestBanner : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public Text title;

    void Start()
    {
        StartCoroutine(FadeInOut());
    }

    public void SetTitle (string name)
    {
        title.text = name;
    }

    private IEnumerator FadeInOut()
    {
        for (int i = 0; i < 30; i += 1)
        {
            // i = 0 gives -1, clamped to 0; 10 to 20 give 1 or more; 25 is back to 0.
            float opaque = 2.0f - Mathf.Abs((i - 15) * 0.2f);
            canvasGroup.alpha = Mathf.Clamp01 (opaque);
            yield return new WaitForSecondsRealtime (0.1f);
        }
        Destroy (gameObject);
    }
}
