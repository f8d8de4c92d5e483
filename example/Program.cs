/*
 * The console host: starts the game, prints the engine's log as it happens, and plays typed commands
 * (from standard input or a file), one a line. Usage:
 *   Example [--save DIR] [--lang LANGUAGE] [--editor] [--offline] [COMMANDFILE]
 * The save folder is --save, else the environment variable ARCHERY_SAVE, else ./saves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Reads the options, starts the game once, then treats each input line as a command for Host until
/// the input ends, a quit command comes or the game asks to quit. A malformed command or a value
/// that fails to parse prints Help and the host carries on. Main returns 2 when the options are bad
/// and 0 otherwise.
/// </summary>
public static class Program
{
	const string Help =
		"commands (points in screen pixels from the lower left):\n" +
		"  tap X Y                       one finger down and up (runs 0.5 s)\n" +
		"  touch ID PHASE X Y [...]      fingers in one frame; PHASE Began|Moved|Stationary|Ended|Canceled\n" +
		"  mouse X Y down|up|move [right]\n" +
		"  key KEY                       a key pressed for one frame (e.g. key Escape)\n" +
		"  tilt X Y Z                    the device's acceleration\n" +
		"  wait N                        N seconds of game time\n" +
		"  screen                        the visible texts and where a tap reaches them, the looping sounds\n" +
		"  editor on|off                 mouse (editor) controls\n" +
		"  online on|off                 the network\n" +
		"  quit\n" +
		"  (an empty line runs one frame)";

	public static int Main(string[] args)
	{
		// The environment variable is read first, so --save overrides it; if it is missing or
		// empty, ./saves is used below.
		string save = Environment.GetEnvironmentVariable("ARCHERY_SAVE"), file = null;
		SystemLanguage language = SystemLanguage.English;
		bool editor = false, online = true;
		for (int i = 0; i < args.Length; i++)
		{
			switch (args[i])
			{
				// When --save or --lang is the last argument, the guard fails and it falls to
				// default, where its leading dash reports it as an unknown argument.
				case "--save" when i + 1 < args.Length: save = args[++i]; break;
				case "--lang" when i + 1 < args.Length:
					// Parsing ignores case, so "german" is accepted as well as "German".
					if (!Enum.TryParse(args[++i], true, out language))
						return Usage("unknown language '" + args[i] + "'");
					break;
				case "--editor": editor = true; break;
				case "--offline": online = false; break;
				default:
					// Only one bare argument is taken as the command file; a second one, or an
					// unknown dash option, ends the run with usage code 2.
					if (args[i].StartsWith("-") || file != null)
						return Usage("unknown argument '" + args[i] + "'");
					file = args[i];
					break;
			}
		}
		if (string.IsNullOrEmpty(save))
			save = Path.Combine(Directory.GetCurrentDirectory(), "saves");
		TextReader input = Console.In;
		if (file != null)
		{
			if (!File.Exists(file))
				return Usage("no command file '" + file + "'");
			input = new StreamReader(file);
		}

		// The handler is added before Game.Start, so messages logged while the scenes are built
		// are printed too.
		Engine.Logged += (kind, message) => Console.WriteLine("[" + kind + "] " + message);
		Console.WriteLine("[Host] save folder " + Path.GetFullPath(save) + ", language " + language +
			(editor ? ", editor" : ", Android") + (online ? "" : ", offline"));
		Game.Start(save, language, editor, online);

		string line, end = "end of input";
		while ((line = input.ReadLine()) != null)
		{
			// When the commands are not typed at a terminal, echoing each one puts it beside the
			// log lines it caused.
			if (file != null || Console.IsInputRedirected)
				Console.WriteLine("> " + line);
			if (!Run(line.Trim()))
			{
				end = "quit";
				break;
			}
			// This is checked after every command, because a tap or wait may run the frame in
			// which the game quits.
			if (Host.QuitRequested)
			{
				end = "the game quit (Application.Quit)";
				break;
			}
		}
		Console.WriteLine("[Host] " + end);
		return 0;
	}

	static int Usage(string problem)
	{
		Console.Error.WriteLine(problem + "\nusage: Example [--save DIR] [--lang LANGUAGE] [--editor] [--offline] [COMMANDFILE]");
		return 2;
	}

	// Plays one command; false ends the host.
	static bool Run(string line)
	{
		// Removing empty entries lets the words be separated by several spaces.
		string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		try
		{
			// Only the command word is lower-cased, so on/off, down/up/move and right must be
			// typed in lower case; touch phases and key names are parsed ignoring case.
			switch (w.Length == 0 ? "" : w[0].ToLowerInvariant())
			{
				case "": Host.Frame(); return true;
				case "quit": return false;
				case "tap" when w.Length == 3: Host.Tap(Num(w[1]), Num(w[2])); return true;
				// Each finger takes four words, so "touch 0 Began 10 20 1 Began 30 40" puts two
				// fingers down in one frame.
				case "touch" when w.Length > 1 && (w.Length - 1) % 4 == 0:
					var fingers = new List<(int, TouchPhase, float, float)>();
					for (int i = 1; i < w.Length; i += 4)
						fingers.Add((int.Parse(w[i], CultureInfo.InvariantCulture), Enum.Parse<TouchPhase>(w[i + 1], true), Num(w[i + 2]), Num(w[i + 3])));
					Host.Touch(fingers.ToArray());
					return true;
				case "mouse" when (w.Length == 4 || w.Length == 5 && w[4] == "right") && new[] { "down", "up", "move" }.Contains(w[3]):
					// "move" passes null so the buttons stay as they were; a fifth word, already
					// checked to be "right", selects the right button.
					Host.Mouse(Num(w[1]), Num(w[2]), w[3] == "move" ? (bool?)null : w[3] == "down", w.Length == 5);
					return true;
				case "key" when w.Length == 2: Host.Key(Enum.Parse<KeyCode>(w[1], true)); return true;
				case "tilt" when w.Length == 4: Host.Tilt(Num(w[1]), Num(w[2]), Num(w[3])); return true;
				case "wait" when w.Length == 2: Host.Wait(Num(w[1])); return true;
				case "screen" when w.Length == 1: PrintScreen(); return true;
				case "editor" when w.Length == 2 && (w[1] == "on" || w[1] == "off"): Host.SetEditorControls(w[1] == "on"); return true;
				case "online" when w.Length == 2 && (w[1] == "on" || w[1] == "off"): Host.SetOnline(w[1] == "on"); return true;
			}
		}
		catch (FormatException) { }
		catch (ArgumentException) { }
		// A command that matched no case, or a parse that threw FormatException or
		// ArgumentException, ends up here.
		Console.WriteLine(Help);
		return true;
	}

	/// <summary>
	/// The invariant culture makes "1.5" parse the same on any machine, and NumberStyles.Float also
	/// accepts exponents such as "2e-1".
	/// </summary>
	static float Num(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

	static void PrintScreen()
	{
		List<ScreenText> texts = Host.Screen();
		// A darkness of 0.01 or less is left out; 0.456, for example, prints as 46%.
		Console.WriteLine("[Screen] " + texts.Count + " text(s) at " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s" +
			(Host.Darkness > 0.01f ? ", faded to black by " + Mathf.RoundToInt(Host.Darkness * 100) + "%" : ""));
		foreach (ScreenText text in texts)
			Console.WriteLine("  " + text);
		foreach (ScreenText target in Host.Targets())
			Console.WriteLine("  target " + target);
		// Arrows still Loaded on a bow are skipped, and stuck arrows name the object they hang in.
		foreach (ArrowControls arrow in UnityEngine.Object.FindObjectsOfType<ArrowControls>())   // the shot arrows, as the cameras show them
			if (arrow.State != ArrowControls.EState.Loaded)
				Console.WriteLine("  arrow of " + arrow.owner.name + " " + arrow.State + " at " + arrow.ArrowTop +
					(arrow.State == ArrowControls.EState.Stuck ? " in " + arrow.transform.parent.name : ""));
		foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>())   // what the speakers play on and on
			if (source.isPlaying && source.loop)
				Console.WriteLine("  sound \"" + source.clip.name + "\" volume " + source.volume.ToString("0.00", CultureInfo.InvariantCulture));
	}
}
