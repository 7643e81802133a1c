/*
 * Names a CanvasGroup so PopupManager can find, fade and toggle it.
 */
using UnityEngine;

public class Popup : MonoBehaviour
{
    public string popupName;
    public CanvasGroup popupCanvas;
}
