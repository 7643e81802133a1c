/*
 * Clicking the required Button opens a native file panel for PNG files and loads the first chosen
 * file into the output RawImage's texture through a WWW coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SFB;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileImage : MonoBehaviour, IPointerDownHandler
{
	public RawImage output;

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
		var paths = StandaloneFileBrowser.OpenFilePanel("Title", "", ".png", false);
		if (paths.Length > 0)
		{
			StartCoroutine(OutputRoutine(new System.Uri(paths[0]).AbsoluteUri));
		}
	}

	private IEnumerator OutputRoutine(string url)
	{
		var loader = new WWW(url);
		yield return loader;
		output.texture = loader.texture;
	}
}
