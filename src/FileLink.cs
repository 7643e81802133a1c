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
        // Replaces every occurrence of the client's username inside the owner text with "Vous",
        // including occurrences within longer names.
        owner.text = file.owner.Replace(AccountManager.clientAccount.username, "Vous");
        owner.color = userColor;
        // The size arrives as a string; int.Parse throws on a non-numeric value or one above about
        // 2 GB.
        size.text = Utilities.FormatSize(int.Parse(file.size));
    }

    public void ShowFile()
    {
        GameManager.Instance.ShowFile(file);
    }
}
