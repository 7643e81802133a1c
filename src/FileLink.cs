using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FileLink : MonoBehaviour
{
    [Header("References")]
    public Image icon;
    public TMP_Text filename;
    public TMP_Text owner;
    public TMP_Text size;

    [HideInInspector] public FileData file;

    public void Setup(FileData fileData)
    {
        file = fileData;

        Color userColor = GameManager.Instance.GetColor(file.owner);

        icon.sprite = GameManager.Instance.GetIcon(Path.GetExtension(file.name));
        filename.text = file.name;
        // Only an owner that is exactly the client's username is shown as "Vous".
        owner.text = file.owner == AccountManager.clientAccount.username ? "Vous" : file.owner;
        owner.color = userColor;
        // The size arrives as a string; long.Parse throws on a non-numeric value.
        size.text = Utilities.FormatSize(long.Parse(file.size));
    }

    public void ShowFile()
    {
        GameManager.Instance.ShowFile(file);
    }
}
