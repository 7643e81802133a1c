/*
 * Follows the same flow as the image sample, but the panel filters on txt and the loaded file's
 * text replaces the output Text once the WWW request finishes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using SFB;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileText : MonoBehaviour, IPointerDownHandler
{
	public Text output;

	public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
	{
	}

	void Start()
	{
		var button = GetComponent<Button>();
		button.onClick.AddListener(OnClick);
	}

	private void OnClick()
	{
		var paths = StandaloneFileBrowser.OpenFilePanel("Title", "", "txt", false);
		// A cancelled panel yields an empty array, so nothing is loaded.
		if (paths.Length > 0)
		{
			StartCoroutine(OutputRoutine(new System.Uri(paths[0]).AbsoluteUri));
		}
	}

	private IEnumerator OutputRoutine(string url)
	{
		var loader = new WWW(url);
		yield return loader;

		output.text = loader.text;
	}
}
