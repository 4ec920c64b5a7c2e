/*
 * Static logging, tracing and assertion helpers for Unity. Every public entry point carries
 * Conditional("S8DEBUG"), so calls to it are compiled in only where that symbol is defined. Each
 * log or assert call builds a fresh S8Debug instance. The message then passes through
 * FormatLogString, which turns each argument into a recursive description before string.Format
 * runs. Feature and method logs wrap the text in a rich-text colour tag taken from a hash of the
 * name. A failed assert spawns a GameObject whose IMGUI component shows the message until clicked,
 * and TraceEnter/TraceExit append indented entries to a shared static list.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;

namespace Belsavel.Core
{
	public class S8Debug
	{
		/// <summary>
		/// Objects already described during this one call; an object met again is printed with
		/// ToString instead, which stops reference cycles from recursing forever.
		/// </summary>
		private HashSet<System.Object>	_alreadyPrintedSet;

		private S8Debug()
		{
			_alreadyPrintedSet = new HashSet<System.Object>();
		}

		/// <summary>
		/// Draws the assert dialog each GUI pass until it destroys its own GameObject.
		/// </summary>
		private class S8AssertHelper : MonoBehaviour
		{
			private const float			kS8AssertDialogWidthPercent = 50f;
			private const float			kS8AssertDialogHeightPercent = 30f;

			private string				_text;
			/// <summary>
			/// Starts true, so a component that never received Setup removes itself on its first
			/// OnGUI.
			/// </summary>
			private System.Boolean		_assertCondition = true;
			
			private void Awake()
			{
			    // Keeps the dialog alive across scene loads until it is dismissed.
			    UnityEngine.Object.DontDestroyOnLoad(gameObject);
			}
			
			private void OnGUI()
			{
				if (_assertCondition)
				{
					GameObject.Destroy(gameObject);
					return;
				}
				
				// For a 1920x1080 screen this gives width 960, height 324, left 480 and top 378, a
				// box centred on screen.
				float width = Screen.width * kS8AssertDialogWidthPercent * 0.01f,
						height = Screen.height * kS8AssertDialogHeightPercent * 0.01f,
						left = (Screen.width - width) / 2,
						top = (Screen.height - height) / 2;

				// A copy of the skin's style, so centring it leaves every other text area as it was.
				GUIStyle textStyle = new GUIStyle(GUI.skin.textArea);
	            textStyle.alignment = TextAnchor.MiddleCenter;

				Rect textRect = new Rect(left, top, width, height);
				GUI.TextArea(textRect, _text, textStyle);
				
				// The full-screen button is drawn with a clear background, so it is invisible and
				// a click anywhere dismisses the dialog; the colour is restored afterwards so
				// later GUI drawing is unaffected.
				Color prevBackgroundColor =  GUI.backgroundColor;
				GUI.backgroundColor = Color.clear;
				Rect buttonRect = new Rect(0,0,Screen.width,Screen.height);
				if (GUI.Button(buttonRect, string.Empty))
				{
					GameObject.Destroy(gameObject);
				}
				GUI.backgroundColor = prevBackgroundColor;
			}
			
			public void Setup(bool condition, string text)
			{
				_assertCondition = condition;
				_text = text;
			}
		};
		
		/// <summary>
		/// Checked by LogValue and AssertValue at run time; false suppresses output and dialogs
		/// even where S8DEBUG is defined.
		/// </summary>
		public static bool 	loggingEnabled 	= true;

		[Conditional("S8DEBUG")]
		public static void Log(string rawMessage, params object[] args)
		{
			S8Debug helper 		= new S8Debug();
			helper.LogValue(rawMessage, UnityEngine.Debug.Log, args);
		}
		
		[Conditional("S8DEBUG")]
		public static void LogWarning(string rawMessage, params object[] args)
		{
			S8Debug helper 		= new S8Debug();
			helper.LogValue(rawMessage, UnityEngine.Debug.LogWarning, args);
		}
		
		[Conditional("S8DEBUG")]
		public static void LogError(string rawMessage, params object[] args)
		{
			S8Debug helper 		= new S8Debug();
			helper.LogValue(rawMessage, UnityEngine.Debug.LogError, args);
		}

		[Conditional("S8DEBUG")]
		public static void LogFeature(string featureName, string rawMessage, params object[] args)
		{
			S8Debug helper 		= new S8Debug();

			// The colour tag is added before the arguments are substituted, so the wrapper text
			// itself must hold no braces.
			string logMessage 	= helper.FormatFeatureString(featureName, rawMessage);
			helper.LogValue(logMessage, UnityEngine.Debug.Log, args);
		}

		[Conditional("S8DEBUG")]
		public static void LogMethod()
		{
			// A null message takes the IsNullOrEmpty branch below, which logs only the method
			// name.
			LogMethod(null);
		}

		[Conditional("S8DEBUG")]
		public static void LogMethod(string rawMessage, params object[] args)
		{
			// Frame 0 is this method, so the search for a non-S8Debug frame starts from the
			// innermost call.
			StackTrace stackTrace 	= new StackTrace();
			// The first frame outside S8Debug is the method that called LogMethod, through either
			// overload; its declaring type becomes the feature name that picks the colour.
			MethodBase method		= stackTrace.GetFrames().Select(frame => frame.GetMethod()).First(m => m.DeclaringType != typeof(S8Debug));
			
			string outMessage;
			if (string.IsNullOrEmpty(rawMessage))
			{
				outMessage = string.Format("called method \"{0}\"", method.Name);
			}
			else
			{
				outMessage = string.Format("called method \"{0}\" - {1}", method.Name, rawMessage);
			}
			
			S8Debug helper 		= new S8Debug();
			string logMessage 	= helper.FormatFeatureString(method.DeclaringType.Name, outMessage);
			helper.LogValue(logMessage, UnityEngine.Debug.Log, args);
		}

		public struct TraceInfo{
			public string	traceMessage;
			public string	className;
			public int		lineNo;
		}

		/// <summary>
		/// Nesting depth shared by TraceEnter and TraceExit, adding four spaces of indent per
		/// level.
		/// </summary>
		public	static int indentLevel;
		public	static List<TraceInfo> timeTraces = new List<TraceInfo>();

		[Conditional("S8DEBUG")]
		public static void TraceEnter(){
			// Skipping one frame reaches the caller of TraceEnter; true requests file information,
			// and the line number reads as 0 when none is available.
			var frame = new StackFrame(1,true);
			//方法の情報を取得
			string className = string.Empty;
			string methodName = string.Empty;
			
			var method = frame.GetMethod();
			if(method != null) {
				if (method.DeclaringType !=null ) {
					className = method.DeclaringType.Name;
				}
				methodName = method.Name;
			}
			int lineNo = frame.GetFileLineNumber();
			// At depth 2 and time 3.5 this yields "3.50", a tab, eight spaces, then ">
			// Class.Method".
			string trace = string.Format("{0}\t{3}> {1}.{2}",Time.realtimeSinceStartup.ToString("0.00"),className,methodName,new String(' ',S8Debug.indentLevel*4));
			
			S8Debug.timeTraces.Add(new TraceInfo(){
				traceMessage = trace,
				className = className,
				lineNo = lineNo
			});
			
			S8Debug.indentLevel++;
		}

		[Conditional("S8DEBUG")]
		public static void TraceExit(){
			// Decrementing before formatting makes the exit line align with its matching enter
			// line, and an unmatched exit leaves the depth at zero.
			if (S8Debug.indentLevel > 0){
				S8Debug.indentLevel--;
			}
			var frame = new StackFrame(1,true);
			//方法の情報を取得
			string className = string.Empty;
			string methodName = string.Empty;
			
			var method = frame.GetMethod();
			if(method != null) {
				if (method.DeclaringType !=null ) {
					className = method.DeclaringType.Name;
				}
				methodName = method.Name;
			}
			int lineNo = frame.GetFileLineNumber();
			string trace = string.Format("{0}\t{3}< {1}.{2}",Time.realtimeSinceStartup.ToString("0.00"),className,methodName,new String(' ',S8Debug.indentLevel*4));
			
			S8Debug.timeTraces.Add(new TraceInfo(){
				traceMessage = trace,
				className = className,
				lineNo = lineNo
			});

		}

		[Conditional("S8DEBUG")]
		public static void Assert(bool condition, string rawMessage, params object[] args)
		{
			// Assert both shows the dialog and logs a warning, while AssertFeature below only
			// shows the dialog.
			if (condition) return;
			
			S8Debug helper 	= new S8Debug();
			helper.AssertValue(condition, rawMessage, args);
			helper.LogValue(rawMessage, UnityEngine.Debug.LogWarning, args);
		}
		
		[Conditional("S8DEBUG")]
		public static void AssertFeature(string featureName, bool condition, string rawMessage, params object[] args)
		{
			if (condition) return;
			
			S8Debug helper 	= new S8Debug();
			helper.AssertValue(condition, rawMessage, args);
		}

		private void LogValue(string rawMessage, Action<string> logMethod, params object[] args)
		{
			if (loggingEnabled)
			{
				string logMessage 	= FormatLogString(rawMessage, args);
				logMethod(logMessage);
			}
		}
		
		private void AssertValue(bool condition, string rawMessage, params object[] args)
		{
			// The dialog object is only created in play mode.
			if (loggingEnabled && Application.isPlaying && !condition)
			{
				string logMessage 				= FormatLogString(rawMessage, args);
					
				GameObject assertObject 		= new GameObject("S8Assert");
				S8AssertHelper assertComponent	= assertObject.AddComponent<S8AssertHelper>();
				// condition is always false at this point, so the component keeps drawing instead
				// of destroying itself.
				assertComponent.Setup(condition, logMessage);
			}
		}
		
		private string FormatLogString(string rawMessage, params object[] args)
		{
			// With no argument array, or an empty one, the message is returned as is, so braces in
			// it are never parsed as format slots.
			if (args == null || args.Length == 0)
			{
				return rawMessage;
			}
			
			// Arguments become strings first, so format specifiers such as {0:F2} have no effect
			// on them.
			string[] descriptions 	= new string[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				descriptions[i] 		= Description(args[i]);
			}
			
			string logMessage 		= string.Format(rawMessage, descriptions);
			return logMessage;
		}
		
		private string Description(object obj)
		{
			if (obj == null)
			{
				return "<null>";
			}
			
			// Primitives, strings and decimals print directly and are never recorded in the
			// printed set.
			if (obj.GetType().IsPrimitive || obj is string || obj is decimal)
			{
				return obj.ToString();
			}
			
			if (AlreadyPrinted(obj))
			{
				return obj.ToString();
			}
			MarkAsPrinted(obj);
			
			// IDictionary is tested before IList, so a type implementing both prints as a
			// dictionary.
			if (obj is IDictionary)
			{
				return DictionaryDescription((IDictionary) obj);
			}
			
			if (obj is IList)
			{
				return ListDescription((IList) obj);
			}
			
			return ObjectDescription(obj);
		}
		
		private bool AlreadyPrinted(object obj)
		{
			return _alreadyPrintedSet.Contains(obj);
		}
		
		private void MarkAsPrinted(object obj)
		{
			_alreadyPrintedSet.Add(obj);
		}
		
		private string ObjectDescription(object obj)
		{
			Type type = obj.GetType();
			
			string message = type.FullName + " {\n";
			// Public and non-public instance fields are each described recursively; properties are
			// not included.
			foreach (var field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public))
			{
				message += string.Format("{0} = {1}", field.Name, Description(field.GetValue(obj)) + ",\n");
			}
			message += "}";
			return message;
		}
		
		private string DictionaryDescription(IDictionary dict)
		{
			string message = "{\n";
			foreach (DictionaryEntry item in dict)
			{
				// Only values are described recursively; keys use plain ToString.
				message += string.Format("{0} = {1}", item.Key.ToString(), Description(item.Value)) + ",\n";
			}
			message += "}";
			return message;
		}
		
		private string ListDescription(IList list)
		{
			string message = "[\n";
			foreach (var item in list)
			{
				message += Description(item) + ",\n";
			}
			message += "]";
			return message;
		}
		
		private string FormatFeatureString(string featureName, string rawMessage)
		{
			string hexColor 	= HexColorForFeature(featureName);
			string logMessage	= string.Format("<color={0}><b>{1}: </b>{2}</color>", hexColor, featureName, rawMessage);
			return logMessage;
		}

		private string HexColorForFeature(string featureName)
		{
			// Example: hash 0x00123456 gives r 0x12, g 0x34 (52, raised to 155 = 0x9B) and b 0x56,
			// so "#129B56".
			int hash 	= featureName.GetHashCode();
			
			// The masks drop the sign bits, so each channel stays within 0 to 255 even for a
			// negative hash.
			int r 		= (hash & 0xFF0000) >> 16;
			int g 		= Mathf.Clamp((hash & 0x00FF00) >> 8, 155, 255); // for readability
			int b 		= (hash & 0x0000FF);
			return string.Format("#{0}{1}{2}", r.ToString("X2"), g.ToString("X2"), b.ToString("X2"));
		}
	}
}
