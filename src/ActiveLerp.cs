/*
 * Fades a CanvasGroup toward fully shown or hidden, as chosen by SetActive.
 */
using UnityEngine;

public class ActiveLerp : MonoBehaviour
{
    [Header("Settings")]
    public float lerpSpeed = 10.0f;

    [Header("References")]
    public CanvasGroup canvasGroup;

    private float targetValue;

    void Update()
    {
        // With lerpSpeed 10 at 60 fps, about 17% of the remaining gap closes each frame, so the
        // alpha nears the target without landing on it exactly.
        canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, targetValue, Time.deltaTime * lerpSpeed);

    }

    public void SetActive(bool state)
    {
        targetValue = state ? 1 : 0;
    }
}
