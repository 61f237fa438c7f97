// The host's part, Unity's in the real game: the assets, the scene, the frames and the touches typed on standard input.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

// Builds once and prints the first screen, then plays each input line as one command until
// ReadLine returns null.
Scene.Build();
Console.Write(Scene.Screen());
string line;
while((line = Console.ReadLine()) != null)
	Console.Write(Scene.Run(line));

public static class Scene {
	// A new start: the assets, the scene that main's public fields expect, and the first frame.
	public static main Build () {
		// Reset empties the scene, assets, coroutines, invokes, time, touches and cached
		// PlayerPrefs, so each Build starts fresh, including the ones the tests call again, yet
		// rereads the saved leaderboard from its file.
		PlayerLoop.Reset();
		// The ad SDK's prefab is not rebuilt: a blank object stands in for it.
		Resources.Add("MoPub", new GameObject("MoPub"));
		// Resources.Add takes an object out of the scene, so an asset gets no frames or raycast
		// hits; only its instantiated copies do.
		Resources.Add("Selection", Make<BaseObject>("Selection", 0, 0).gameObject);
		var block = Make<Renderer>("BackgroundBlock", 0, 0).gameObject;
		block.AddComponent<BackgroundBlock>();
		Resources.Add("BackgroundBlock", block);
		var gem = Make<Renderer>("Gem", 0, 0).gameObject;
		gem.AddComponent<Gem>();
		// Gems on layer 9 and buttons on layer 8 (MakeButton) let a Raycast layer mask tell them
		// apart.
		gem.layer = 9;
		Resources.Add("Gem", gem);
		// Placeholder art: blank materials.
		Resources.Add("Bkg/dark", new Material { name = "tile dark" });
		Resources.Add("Bkg/lit", new Material { name = "tile lit" });
		for(int i = 0; i < 7; i++)
			Resources.Add("Gems/" + i, new Material { name = "gem " + i });

		var camera = Make<Camera>("Main Camera", 0, 0);
		// With the camera at x = y = 0, world (3, 3) maps to screen (192, 192) at 64 pixels a
		// unit.
		camera.transform.position = new Vector3(0, 0, -10);
		var game = camera.gameObject.AddComponent<main>();
		camera.gameObject.AddComponent<Menu>();
		game.audioM = Make<AudioSource>("SoundManger", 0, 0).gameObject.AddComponent<SoundManger>();
		// Clip order follows SoundManger.Audio; the printed names, such as sound: swap, are what
		// the tests look for.
		game.audioM.clips = new[] { "click", "swap", "level clear", "game over" }.Select(n => new AudioClip { name = n }).ToArray();
		game.message = Make<Message>("Message", -2, 4);
		game.message.text = game.message.gameObject.AddComponent<TextMesh>();
		// Buttons parented under an inactive panel stay inactive in the hierarchy until the panel
		// is shown.
		game.message.gameOverPanel = new GameObject("GameOver");
		game.message.gameOverPanel.SetActive(false);
		game.Instructions = new GameObject("Instructions");
		game.Instructions.SetActive(false);
		// The order matters: buttons[3] is taken as VOLUME below, and the tests use that index
		// too.
		game.buttons = new[] {
			MakeButton(Button.ButtonType.PLAY_AGAIN, 3, game.message.gameOverPanel),
			MakeButton(Button.ButtonType.HOME, 4, game.message.gameOverPanel),
			MakeButton(Button.ButtonType.START, 6, game.Instructions),
			MakeButton(Button.ButtonType.VOLUME, 0, null),
			MakeButton(Button.ButtonType.INSTRUCTIONS, 1, null),
		};
		game.soundMaterials = new[] { new Material { name = "sound on" }, new Material { name = "sound off" } };
		game.soundObj = game.buttons[3].gameObject;
		game.soundObj.AddComponent<Renderer>().material = game.soundMaterials[0];
		game.score = Make<TextMesh>("Score", -2, 0);
		game.level = Make<TextMesh>("Level", -2, 7);
		game.timerS = Make<MeshFilter>("Timer", 10, 8).gameObject.AddComponent<timpScript>();
		// One frame runs Awake, Start and Update on every active behaviour before main.self is
		// returned.
		PlayerLoop.Frame();
		return main.self;
	}

	static T Make<T> (string name, float x, float y, GameObject parent = null) where T : Component, new() {
		var made = new GameObject(name);
		made.transform.position = new Vector3(x, y, 0);
		if(parent != null) made.transform.parent = parent.transform;
		return made.AddComponent<T>();
	}

	// The buttons stand in a column right of the board, on the menu layer.
	static Button MakeButton (Button.ButtonType id, float y, GameObject parent) {
		var button = Make<Button>(id.ToString(), 10, y, parent);
		button.ID = id;
		button.gameObject.layer = 8;
		return button;
	}

	// Plays one command (see the README), then a second of frames, and returns the screen.
	public static string Run (string command) {
		string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string verb = words.Length > 0 ? words[0] : "";
		// cell holds the words after the verb when all of them are ints, and is empty when there
		// are none; press START or wait 1.5 give null.
		int[] cell = words.Skip(1).All(w => int.TryParse(w, out _)) ? words.Skip(1).Select(int.Parse).ToArray() : null;
		var button = main.self.buttons.FirstOrDefault(b => words.Length == 2 && b.ID.ToString() == words[1]);
		float seconds = 1;
		if(cell != null && (verb == "tap" && cell.Length == 2 || verb == "drag" && cell.Length == 4)) {
			var game = main.self.game;
			// Even indices are x, checked against gridX, and odd ones are y, checked against
			// gridY: tap 8 0 fails because 8 >= 8.
			if(Enumerable.Range(0, cell.Length).Any(i => cell[i] < 0 || cell[i] >= (i % 2 == 0 ? game.gridX : game.gridY)))
				return "no such cell on the board: " + command + "\n";
			Touches(new Vector3(cell[0], cell[1], 0), new Vector3(cell[cell.Length - 2], cell[cell.Length - 1], 0), verb == "drag");
		} else if(verb == "press" && button != null) {
			Touches(button.Position, button.Position, false);
		} else if(verb != "wait" || words.Length != 2 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0) {
			return "unknown command: " + command + "\n";
		}
		// At 30 frames a second, the default second is 30 frames and wait 45 is 1350.
		for(int i = 0; i < Math.Round(seconds / Time.deltaTime); i++)
			PlayerLoop.Frame();
		return Screen();
	}

	public static void Touches (Vector3 from, Vector3 to, bool drag) {
		Touch(TouchPhase.Began, from);
		if(drag) Touch(TouchPhase.Moved, to);
		Touch(TouchPhase.Ended, to);
		// Each phase took one frame, so a tap spends two frames and a drag three; clearing the
		// touches keeps later frames touch-free.
		Input.touches = new Touch[0];
	}

	static void Touch (TouchPhase phase, Vector3 world) {
		Input.mousePosition = main.self.camera.WorldToScreenPoint(world);
		Input.touches = new[] { new Touch { phase = phase, position = new Vector2(Input.mousePosition.x, Input.mousePosition.y) } };
		PlayerLoop.Frame();
	}

	// The board has a row for each x: each cell's gem type, and * where its tile is lit.
	public static string Screen () {
		var self = main.self;
		var game = self.game;
		var screen = new StringBuilder();
		screen.AppendLine("menu " + self.gemM.menuState + (self.pause ? ", paused" : "") + ", message: " + self.message.text.text);
		screen.AppendLine("level " + self.level.text + ", score " + self.score.text + ", timer " + self.timerS.currentAngle + " degrees");
		// GemsHolder is null before the first level and after HOME, since a destroyed object
		// compares equal to null. Otherwise each cell prints three characters: its type
		// right-aligned in two, or - for no gem, then * if lit, as ' 3*'.
		if(game.GemsHolder == null)
			screen.AppendLine("no board");
		else
			for(int x = 0; x < game.gridX; x++)
				screen.AppendLine(string.Concat(Enumerable.Range(0, game.gridY).Select(y =>
					(game.gems[x,y] == null ? " -" : game.gems[x,y].GemType.ToString().PadLeft(2)) + (game.background[x,y].BkgState ? "*" : " "))));
		// In the main menu a tap only goes in game.
		var pressable = self.buttons.Where(b => self.gemM.menuState == Menu.MenuState.INGAME && b.gameObject.activeInHierarchy);
		screen.AppendLine("buttons: " + string.Join(" ", pressable.Select(b => b.ID)));
		screen.AppendLine("leaderboard: " + string.Join(", ", self.leaderboard.entries.Select(e => e.Key + " " + e.Value)));
		return screen.ToString();
	}
}
