/*
 * Picks several files of any type, converts each path to a file URI and reads them one after
 * another in a coroutine, showing their combined text in the output Text.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using SFB;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileTextMultiple : MonoBehaviour, IPointerDownHandler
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
		var paths = StandaloneFileBrowser.OpenFilePanel("Open File", "", "", true);
		if (paths.Length > 0)
		{
			List<string> distPaths = new List<string>(paths.Length);
			for (int i = 0; i < paths.Length; i++)
			{
				distPaths.Add(new System.Uri(paths[i]).AbsoluteUri);
			}
			StartCoroutine(OutputRoutine(distPaths.ToArray()));

		}
	}

	private IEnumerator OutputRoutine(string[] urlArr)
	{
		string outputText = "";
		for (int i = 0; i < urlArr.Length; i++)
		{
			var loader = new WWW(urlArr[i]);
			yield return loader;
			// Texts join in panel order with no separator: files holding x and y show as xy.
			outputText += loader.text;
		}
		// Assigned once, after the last load.
		output.text = outputText;
	}
}
