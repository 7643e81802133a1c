/*
 * Eases a slider toward a target each frame; SetValue moves only the target, while SetValueInstant
 * also jumps the slider so Update has nothing left to ease.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderLerp : MonoBehaviour
{
    [Header("Settings")]
    public float lerpSpeed;

    private float targetValue;
    [Header("References")]
    public Slider slider;

    void Update()
    {
        slider.value = Mathf.Lerp(slider.value, targetValue, Time.deltaTime * lerpSpeed);
    }

    public void SetValue(float newValue)
    {
        targetValue = newValue;
    }

    public void SetValueInstant(float newValue)
    {
        targetValue = newValue;
        slider.value = newValue;
    }
}
