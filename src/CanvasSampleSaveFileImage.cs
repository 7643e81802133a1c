/*
 * On Awake, prepares the PNG bytes of a solid red 100 by 100 texture; on a button click, asks for
 * a save location and writes those bytes there.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SFB;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileImage : MonoBehaviour, IPointerDownHandler
{
	public Text output;

	private byte[] _textureBytes;

	// Create some dummy texture to save
	private void Awake()
	{
		const int width = 100;
		const int height = 100;
		var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
		for (var x = 0; x < width; x++)
		{
			for (var y = 0; y < height; y++)
			{
				tex.SetPixel(x, y, Color.red);
			}
		}
		tex.Apply();

		// Only the encoded bytes are kept and the texture is destroyed right after, so each click
		// writes the same buffer.
		_textureBytes = tex.EncodeToPNG();
		Destroy(tex);
	}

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
		var path = StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "png");
		if (!string.IsNullOrEmpty(path))
		{
			File.WriteAllBytes(path, _textureBytes);
		}
	}
}
