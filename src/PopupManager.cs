/*
 * Shows at most one named popup: OpenPopup and ClosePopup only set the target, and Update eases
 * each popup's alpha toward 1 if opened or 0 otherwise, switching input instantly.
 */
using UnityEngine;

public class PopupManager : MonoBehaviour
{
    public static PopupManager Instance;
    [Space(10)]
    public Popup[] popups;
    public bool fetchPopups;
    [Space(10)]
    public float lerpSpeed = 10;
    Popup openedPopup;

    private void Awake()
    {
        Instance = this;
    }
    private void OnValidate()
    {
        if (fetchPopups == false)
            return;

        fetchPopups = false;
        // Ticking fetchPopups in the Inspector refills popups from children, inactive ones
        // included, then unticks itself.
        popups = GetComponentsInChildren<Popup>(true);

    }
    private void Update()
    {
        foreach (Popup popup in popups)
        {
            popup.popupCanvas.alpha = Mathf.Lerp(popup.popupCanvas.alpha, openedPopup == popup ? 1 : 0, lerpSpeed * Time.deltaTime);
            popup.popupCanvas.interactable = openedPopup == popup;
            popup.popupCanvas.blocksRaycasts = openedPopup == popup;
        }
    }

    public void OpenPopup(string popupName)
    {
        foreach (Popup popup in popups)
        {
            // An unknown name leaves the current popup open.
            if (popup.popupName != popupName)
                continue;

            openedPopup = popup;
            return;
        }
    }

    public void ClosePopup()
    {
        openedPopup = default;
    }
}
