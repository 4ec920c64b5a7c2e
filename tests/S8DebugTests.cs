/*
 * Tests pin S8Debug's output by sending standard output to a StringWriter and comparing the text
 * exactly or against a pattern. The constructor resets screen size, trace depth and the trace
 * list, and Dispose restores the console and the logging and playing flags. Dialogs show up only
 * when a test calls GUI.RunPass itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The tests share S8Debug's and the engine's static state and standard output.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Belsavel.Core.Tests
{
	public class S8DebugTests : IDisposable
	{
		/// <summary>
		/// One public and one private collection field, so the expected dump shows that both are
		/// written, with lists as brackets and dictionaries as key = value.
		/// </summary>
		private class Holder
		{
			public List<int>				list	= new List<int> { 1 };
			private Dictionary<string, int>	dict	= new Dictionary<string, int> { { "a", 2 } };
		}

		/// <summary>
		/// Points to itself, so a dump must stop at the repeat.
		/// </summary>
		private class Node
		{
			public Node	self;
		}

		private readonly TextWriter		_console	= Console.Out;
		private readonly StringWriter	_output		= new StringWriter();

		public S8DebugTests()
		{
			Console.SetOut(_output);
			Screen.width				= 1000;
			Screen.height				= 800;
			S8Debug.indentLevel			= 0;
			S8Debug.timeTraces.Clear();
		}

		public void Dispose()
		{
			// A tap closes any dialog a failed test left open.
			GUI.RunPass((0, 0));
			Console.SetOut(_console);
			S8Debug.loggingEnabled		= true;
			Application.isPlaying		= true;
		}

		[Fact]
		public void LogLevelsDescribeArguments()
		{
			S8Debug.Log("{0} {1} {2} {3}", 5, "text", 1.5m, null);
			S8Debug.LogWarning("{0}", new Holder());
			S8Debug.LogError("{0}", new List<string> { "x" });

			Assert.Equal("[Log] 5 text 1.5 <null>\n"
				+ "[Warning] Belsavel.Core.Tests.S8DebugTests+Holder {\nlist = [\n1,\n],\ndict = {\na = 2,\n},\n}\n"
				+ "[Error] [\nx,\n]\n", _output.ToString());
		}

		[Fact]
		public void LogFeatureColoursLineByNameHash()
		{
			// A name whose hash has a green byte under 155, which the colour must raise to 155 (9B).
			string	name	= Enumerable.Range(0, 1000).Select(i => "Feature" + i).First(n => ((n.GetHashCode() >> 8) & 0xFF) < 155);
			int		hash	= name.GetHashCode();

			S8Debug.LogFeature(name, "hit for {0}", 12);

			// Red is hash bits 16 to 23 and blue is bits 0 to 7; for example, hash 0x00123456
			// gives #129B56, with green raised from 34 to 9B.
			Assert.Equal(string.Format("[Log] <color=#{0:X2}9B{1:X2}><b>{2}: </b>hit for 12</color>\n", (hash >> 16) & 0xFF, hash & 0xFF, name), _output.ToString());
		}

		[Fact]
		public void LogMethodNamesCallerWithMessage()
		{
			S8Debug.LogMethod("with {0}", 2);
			// A null message drops the " - " suffix.
			S8Debug.LogMethod(null);

			string[] lines = _output.ToString().Split('\n');
			// The colour is matched only as six hex digits because the test does not fix it.
			Assert.Matches("^\\[Log\\] <color=#[0-9A-F]{6}><b>S8DebugTests: </b>called method \"LogMethodNamesCallerWithMessage\" - with 2</color>$", lines[0]);
			Assert.Matches("^\\[Log\\] <color=#[0-9A-F]{6}><b>S8DebugTests: </b>called method \"LogMethodNamesCallerWithMessage\"</color>$", lines[1]);
		}

		[Fact]
		public void LogMethodWithoutArgumentsNamesCaller()
		{
			S8Debug.LogMethod();

			Assert.Matches("^\\[Log\\] <color=#[0-9A-F]{6}><b>S8DebugTests: </b>called method \"LogMethodWithoutArgumentsNamesCaller\"</color>\n$", _output.ToString());
		}

		[Fact]
		public void TraceEnterAndExitLineUpNestedCalls()
		{
			Outer();

			Assert.Equal(0, S8Debug.indentLevel);
			Assert.All(S8Debug.timeTraces, trace => Assert.Equal("S8DebugTests", trace.className));
			Assert.All(S8Debug.timeTraces, trace => Assert.True(trace.lineNo > 0));
			string[] expected = { "> S8DebugTests.Outer", "    > S8DebugTests.Inner", "    < S8DebugTests.Inner", "< S8DebugTests.Outer" };
			// The seconds stamp and tab are stripped from each entry; every nesting level adds
			// four spaces, and > marks an entry while < marks an exit.
			Assert.Equal(expected, S8Debug.timeTraces.Select(trace => Regex.Replace(trace.traceMessage, "^\\d+\\.\\d\\d\\t", "")));
		}

		private void Outer()
		{
			S8Debug.TraceEnter();
			Inner();
			S8Debug.TraceExit();
		}

		private void Inner()
		{
			S8Debug.TraceEnter();
			S8Debug.TraceExit();
		}

		[Fact]
		public void FailedAssertWarnsAndShowsDialogUntilTapped()
		{
			S8Debug.Assert(false, "level {0}", 3);
			GUI.RunPass();
			// The tap at 999,799 closes the dialog, so three passes produce only two draws.
			GUI.RunPass((999, 799));
			GUI.RunPass();

			// The dialog is centred at half the screen width and 30% of its height: 1000x800 gives
			// 500x240 at 250 and 280.
			string dialog = "[GUI] TextArea 250,280 500x240 MiddleCenter: level 3\n";
			Assert.Equal("[Warning] level 3\n" + dialog + dialog, _output.ToString());
		}

		[Fact]
		public void FailedAssertFeatureShowsDialogWithoutWarning()
		{
			S8Debug.AssertFeature("Level", false, "no {0}", "exit");
			GUI.RunPass();

			// A failed AssertFeature draws the dialog but writes no warning line.
			Assert.Equal("[GUI] TextArea 250,280 500x240 MiddleCenter: no exit\n", _output.ToString());
		}

		[Fact]
		public void ClearedLoggingEnabledSilencesLogsAndDialogs()
		{
			S8Debug.loggingEnabled = false;
			S8Debug.Log("a");
			S8Debug.LogFeature("F", "b");
			S8Debug.Assert(false, "c");
			GUI.RunPass();

			Assert.Equal("", _output.ToString());
		}

		[Fact]
		public void CycleGuardCoversOneCallOnly()
		{
			Node node = new Node();
			node.self = node;

			S8Debug.Log("{0}", node);
			S8Debug.Log("{0}", node);

			// Inside one call the repeated node prints only as its type name, and the second Log
			// prints the full dump again.
			string dump = "[Log] Belsavel.Core.Tests.S8DebugTests+Node {\nself = Belsavel.Core.Tests.S8DebugTests+Node,\n}\n";
			Assert.Equal(dump + dump, _output.ToString());
		}

		[Fact]
		public void NullOrNoArgumentsLeaveBracesUntouched()
		{
			// With null or no arguments the text is logged as it is, so braces that string.Format
			// would reject are kept.
			S8Debug.Log("{braces} stay", null);
			S8Debug.Log("{\"hp\": 3}");

			Assert.Equal("[Log] {braces} stay\n[Log] {\"hp\": 3}\n", _output.ToString());
		}

		[Fact]
		public void UnmatchedTraceExitKeepsDepthAtZero()
		{
			// An exit without an enter still adds a trace entry, and the depth stays at zero.
			S8Debug.TraceExit();

			Assert.Equal(0, S8Debug.indentLevel);
			Assert.Matches("^\\d+\\.\\d\\d\\t< S8DebugTests.UnmatchedTraceExitKeepsDepthAtZero$", S8Debug.timeTraces.Single().traceMessage);
		}

		[Fact]
		public void PassingAssertDoesNothing()
		{
			S8Debug.Assert(true, "fine");
			GUI.RunPass();

			Assert.Equal("", _output.ToString());
		}

		[Fact]
		public void FailedAssertWhileNotPlayingOnlyWarns()
		{
			// With isPlaying cleared, the failed assert only warns and the pass draws nothing.
			Application.isPlaying = false;
			S8Debug.Assert(false, "stopped");
			GUI.RunPass();

			Assert.Equal("[Warning] stopped\n", _output.ToString());
		}
	}
}
