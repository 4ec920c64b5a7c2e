// Plays the engine (the stand-in in stubs/UnityEngine) and a game script that calls S8Debug.
using System;
using System.Collections.Generic;
using Belsavel.Core;
using UnityEngine;

namespace Example
{
	/// <summary>
	/// Carries a private gold field next to the public items list, so passing it to Log below shows
	/// how the dump writes each kind of field.
	/// </summary>
	public class Inventory
	{
		public List<string>				items	= new List<string> { "sword", "shield" };
		private Dictionary<string, int>	gold	= new Dictionary<string, int> { { "purse", 12 } };
	}

	public static class Program
	{
		public static void Main()
		{
			S8Debug.Log("inventory: {0}", new Inventory());
			S8Debug.LogWarning("low health: {0}", 7);
			S8Debug.LogError("missing save file {0}", "slot1.sav");
			S8Debug.LogFeature("Combat", "hit for {0}", 12);
			S8Debug.LogFeature("Audio", "volume {0}", 0.5f);
			// Logs a method-call line that names the calling method and ends with the formatted
			// text.
			S8Debug.LogMethod("with {0} players", 2);
			LoadLevel();
			// The TraceEnter and TraceExit pairs in LoadLevel and SpawnPlayer fill timeTraces, and
			// each entry holds its message, class name and line number.
			foreach (S8Debug.TraceInfo trace in S8Debug.timeTraces)
			{
				Console.WriteLine("{0} ({1}:{2})", trace.traceMessage, trace.className, trace.lineNo);
			}

			// A failed Assert while Application.isPlaying is set opens a dialog, and the GUI
			// passes below draw it; the tests close the dialog with a tap.
			S8Debug.Assert(false, "level {0} has no spawn point", 3);
			Console.WriteLine("GUI pass:");
			GUI.RunPass();
			Console.WriteLine("GUI pass with a tap at 10,10:");
			GUI.RunPass((10, 10));
			Console.WriteLine("GUI pass:");
			GUI.RunPass();
		}

		private static void LoadLevel()
		{
			// Each TraceEnter needs a matching TraceExit in the same method, because SpawnPlayer's
			// pair nests one level deeper.
			S8Debug.TraceEnter();
			SpawnPlayer();
			S8Debug.TraceExit();
		}

		private static void SpawnPlayer()
		{
			S8Debug.TraceEnter();
			S8Debug.LogMethod();
			S8Debug.TraceExit();
		}
	}
}
