// Stand-in for the engine's player loop: it runs a scene handed in as its root objects.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	/// <summary>
	/// Only objects under the roots are in the scene. Each frame: Awake for components not yet
	/// awake, then Start, then Update, then the coroutines and the console screen's commands; then
	/// Destroy takes effect. An exception
	/// is logged as an error and the loop goes on. Application.Quit ends it after the frame.
	/// </summary>
	public class PlayerLoop
	{
		internal static readonly List<Object> destroyed = new List<Object>();
		internal static int frameCount;
		internal readonly GameObject[] roots;
		readonly Stopwatch clock = Stopwatch.StartNew();

		public bool quit { get; private set; }

		public PlayerLoop(params GameObject[] roots)
		{
			this.roots = roots;
			Application.quitRequested = false;
		}

		public void Run()
		{
			while (!quit) Frame();
		}

		/// <summary>Runs frames until the condition holds, the loop quits or the seconds are spent.</summary>
		public bool RunUntil(Func<bool> condition, double seconds = 10)
		{
			var end = clock.Elapsed.TotalSeconds + seconds;
			while (!condition() && !quit && clock.Elapsed.TotalSeconds < end) Frame();
			return condition();
		}

		public void Frame()
		{
			Thread.Sleep(15);
			var now = (float)clock.Elapsed.TotalSeconds;
			Time.deltaTime = now - Time.time;
			Time.time = now;
			frameCount++;

			var components = roots.SelectMany(root => root.GetComponentsInChildren<Component>(true)).ToList();
			foreach (var component in components.Where(c => !c.awake))
			{
				component.awake = true;
				Call(component, "Awake");
			}
			foreach (var component in components.Where(c => !c.started))
			{
				component.started = true;
				Call(component, "Start");
			}
			foreach (var component in components) Call(component, "Update");
			foreach (var behaviour in components.OfType<MonoBehaviour>())
				foreach (var coroutine in behaviour.coroutines.Where(c => c.startFrame < frameCount).ToArray())
				{
					coroutine.Step();
					if (coroutine.done) behaviour.coroutines.Remove(coroutine);
				}

			ConsoleScreen.HandleCommands(this);
			foreach (var gameObject in destroyed.OfType<GameObject>()) gameObject.transform.parent = null;
			destroyed.Clear();
			quit = Application.quitRequested;
		}

		static void Call(Component component, string method)
		{
			try
			{
				component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
					?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
		}
	}
}
