/*
 * Drives the game from standard input, one command per line. The splash scene is loaded and one
 * frame is run, then each line is parsed and handed to Host or PhotonMaster. A command that acts
 * on input is followed by one frame; wait and frames advance time themselves, and screen only
 * prints. A failing line prints "! Type: message" and the loop goes on until "quit" or the end of
 * input.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using Zalritor;

namespace Zalritor.Example
{
	public static class Program
	{
		const string Help = "lines: wait <s> | frames <n> | key/hold/release <KeyName> | click <label> | clickat <x> <y> | field <label> = <text> | type <text> | focus <name> | enter | mouse <x> <y> | mousedown/mouseup <n> | room <name> <players> <max> [key=value ...] | screen | quit";

		public static void Main(string[] args)
		{
			Scenes.Register();
			Host.LoadScene("Splash");
			Host.Frame();
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				// Blank lines and lines starting with # are skipped, so a piped script can carry
				// notes.
				if (line.Length == 0 || line.StartsWith("#")) continue;
				if (line == "quit") break;
				try
				{
					if (run(line)) Host.Frame();
				}
				catch (Exception e)
				{
					Console.WriteLine("! " + e.GetType().Name + ": " + e.Message);
				}
			}
		}

		static float num(string s)
		{
			// Invariant culture, so "0.5" parses the same under any machine locale.
			return float.Parse(s, CultureInfo.InvariantCulture);
		}

		static KeyCode key(string s)
		{
			// Case-insensitive, so "space" gives KeyCode.Space; an unknown name throws, and Main
			// reports it.
			return (KeyCode)Enum.Parse(typeof(KeyCode), s, true);
		}

		// Runs one device line; returns whether one frame should follow.
		static bool run(string line)
		{
			// cmd is the first word. rest keeps its inner spaces for labels such as "click Play as
			// Guest", while a holds the separate words for numeric arguments; a missing argument
			// makes a[0] throw.
			int sp = line.IndexOf(' ');
			string cmd = sp < 0 ? line : line.Substring(0, sp);
			string rest = sp < 0 ? string.Empty : line.Substring(sp + 1).Trim();
			string[] a = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			switch (cmd)
			{
				case "wait": Host.RunSeconds(num(a[0])); return false;
				case "frames": Host.RunFrames(int.Parse(a[0])); return false;
				case "screen": Console.WriteLine(Host.ScreenText()); return false;
				case "key": Host.PressKey(key(a[0])); break;
				case "hold": Host.HoldKey(key(a[0])); break;
				case "release": Host.ReleaseKey(key(a[0])); break;
				case "click":
					if (!Host.Click(rest)) Console.WriteLine("! nothing to click named \"" + rest + "\"");
					break;
				case "clickat":
					if (!Host.ClickAt(num(a[0]), num(a[1]))) Console.WriteLine("! no button at " + a[0] + " " + a[1]);
					break;
				case "field":
					// Splits at the first '=', so "field Name = a=b" types "a=b" into the field
					// labelled Name.
					int eq = rest.IndexOf('=');
					if (eq < 0) throw new FormatException("field <label> = <text>");
					Host.TypeField(rest.Substring(0, eq).Trim(), rest.Substring(eq + 1).Trim());
					break;
				case "type": Host.Type(rest); break;
				case "focus": Host.Focus(rest); break;
				case "enter": Host.PressReturn(); break;
				case "mouse": Host.MoveMouse(num(a[0]), num(a[1])); break;
				case "mousedown": Host.MouseButton(int.Parse(a[0]), true); break;
				case "mouseup": Host.MouseButton(int.Parse(a[0]), false); break;
				case "room": openRoom(a); break;
				default: Console.WriteLine("! " + Help); return false;
			}
			return true;
		}

		// Opens a room on the Photon stand-in's master server, with the property types the lobby reads.
		static void openRoom(string[] a)
		{
			// a holds the name, the player count and the max players, then key=value pairs; "room
			// R 2 8 curGameState=1 countdownToRace=5.5 map=3" stores (GameState)1, the double 5.5
			// and the int 3.
			Hashtable props = new Hashtable();
			for (int i = 3; i < a.Length; i++)
			{
				int eq = a[i].IndexOf('=');
				if (eq < 0) throw new FormatException("room property key=value");
				string k = a[i].Substring(0, eq), v = a[i].Substring(eq + 1);
				int n;
				if (k == "curGameState") props[k] = int.TryParse(v, out n) ? (GameState)n : (GameState)Enum.Parse(typeof(GameState), v, true);
				else if (k == "countdownToRace") props[k] = double.Parse(v, CultureInfo.InvariantCulture);
				else if (int.TryParse(v, out n)) props[k] = n;
				else props[k] = v;
			}
			// A Hashtable returns null for a missing key, so a room given no curGameState opens in
			// Battle.
			if (props["curGameState"] == null) props["curGameState"] = GameState.Battle;
			PhotonMaster.OpenRoom(a[0], int.Parse(a[1]), int.Parse(a[2]), props);
		}
	}
}
