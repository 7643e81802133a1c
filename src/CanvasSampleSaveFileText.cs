/*
 * On a button click, asks for a save path defaulting to sample.txt and writes a fixed example
 * string there, replacing any existing file.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SFB;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileText : MonoBehaviour, IPointerDownHandler
{
	public Text output;

	private string _data = "Example text created by StandaloneFileBrowser";

	public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
	{
	}

	void Start()
	{
		var button = GetComponent<Button>();
		button.onClick.AddListener(OnClick);
	}

	public void OnClick()
	{
		var path = StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "txt");
		// An empty or null path skips the write, as when no location was chosen.
		if (!string.IsNullOrEmpty(path))
		{
			File.WriteAllText(path, _data);
		}
	}
}
