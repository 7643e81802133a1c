// Stand-in for the engine's UI parts (UnityEngine.UI, .Events, .EventSystems) and for TextMesh Pro
// (TMPro): the fields that src/ reads and sets; the console screen in PlayerLoop.cs shows them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) => listeners.Add(call);

		public void Invoke()
		{
			foreach (var call in listeners.ToArray()) call();
		}

		/// <summary>A clone's listeners call the clone's own parts.</summary>
		internal UnityEvent Retarget(Dictionary<object, object> map)
		{
			var copy = new UnityEvent();
			foreach (var call in listeners)
				copy.AddListener(call.Target != null && map.TryGetValue(call.Target, out var own) ? (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), own, call.Method) : call);
			return copy;
		}
	}
}

namespace UnityEngine.EventSystems
{
	public interface IPointerDownHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public class PointerEventData
	{
	}
}

namespace UnityEngine.UI
{
	public class Button : MonoBehaviour
	{
		public UnityEvent onClick = new UnityEvent();
		public bool interactable = true;
	}

	public class Image : MonoBehaviour
	{
		public Sprite sprite;
	}

	public class RawImage : MonoBehaviour
	{
		public Texture texture;
	}

	public class Text : MonoBehaviour
	{
		public string text = "";
	}

	public class Slider : MonoBehaviour
	{
		public float value;
	}

	public class CanvasScaler : MonoBehaviour
	{
		public Vector2 referenceResolution;
	}
}

namespace TMPro
{
	public class TMP_Text : MonoBehaviour
	{
		public string text = "";
		public Color color = Color.white;
	}

	public class TMP_InputField : MonoBehaviour
	{
		public string text = "";
	}
}
