/*
 * xUnit tests that play the game through the console host's Scene. The constructor points
 * PlayerPrefs at a fresh temporary file, captures console output so the printed sounds can be
 * checked, and builds a new scene; Dispose deletes the file. Deal overwrites gem types so that a
 * test sets its own board, and commands, Touches or Frame calls then play it. Tests run one at a
 * time because the engine classes keep the scene, frames and input in static fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test is a new start of the game through the example's scene, played with its commands.
public class GameTests : IDisposable {
	readonly StringWriter output = new StringWriter();
	main self;

	public GameTests () {
		// A temporary file per test keeps leaderboard saves apart; Build's Reset drops the cached
		// values, so PlayerPrefs reads this file.
		PlayerPrefs.path = Path.GetTempFileName();
		Console.SetOut(output);
		self = Scene.Build();
	}

	public void Dispose () {
		File.Delete(PlayerPrefs.path);
	}

	GamePlay.Game.Game Board { get { return self.game; } }

	void Play (params string[] commands) {
		foreach(var command in commands) Scene.Run(command);
	}

	void Until (Func<bool> done) {
		// At most 3000 frames, which is 100 s of game time; the assert after the loop fails if the
		// condition never came true.
		for(int i = 0; i < 3000 && !done(); i++) PlayerLoop.Frame();
		Assert.True(done());
	}

	// Types (x + 2y) mod 6 leave no run and no move; then the given cells.
	void Deal (params (int x, int y, int type)[] cells) {
		// Neighbours differ by 1 mod 6 along x and by 2 along y, so no two side by side match; (1,
		// 2), for example, gets 5.
		for(int x = 0; x < 8; x++)
			for(int y = 0; y < 8; y++) Board.gems[x,y].GemType = (x + 2 * y) % 6;
		foreach(var cell in cells) Board.gems[cell.x, cell.y].GemType = cell.type;
	}

	// Swapping (5,0) with (5,1) makes the run (5..7, 0); the gem from (4,0) then falls to (7,0), next to (7,1) and (7,2).
	static readonly (int, int, int)[] SwapMakesRun = { (6, 0, 0), (7, 0, 0), (5, 1, 0), (5, 0, 1), (4, 0, 2), (7, 1, 2), (7, 2, 2) };

	bool Lit (int x, int y) { return Board.background[x,y].BkgState; }

	void StartGame () { Play("tap 3 3", "press START"); }

	[Fact]
	public void StartUpShowsTheMainMenuAndATapGoesInGame () {
		// Only an instantiated copy carries (Clone); the registered MoPub asset is outside the
		// scene, so Find would miss it.
		Assert.NotNull(GameObject.Find("MoPub(Clone)"));
		Assert.Equal(config.MAX_GEM_TYPES, self.gemR.gemTypes.Distinct().Count());
		Assert.Equal(Menu.MenuState.MAINMENU, self.gemM.menuState);
		Play("tap 3 3");
		Assert.Equal(Menu.MenuState.INGAME, self.gemM.menuState);
		Assert.True(self.Instructions.activeInHierarchy);
	}

	[Fact]
	public void StartLoadsLevelOneWithNoReadyRun () {
		StartGame();
		Assert.False(self.Instructions.activeInHierarchy || self.pause);
		Assert.Equal("Level 1", self.message.text.text);
		for(int x = 0; x < 8; x++)
			for(int y = 0; y < 8; y++) Assert.Equal(x, Board.gems[x,y].Position.x, 3);
		Assert.False(Board.CheckDestroy());
		Assert.True(self.timerS.currentAngle > 0);
	}

	[Fact]
	public void ASwapThatMakesARunClearsItAndTheFallChains () {
		StartGame();
		Deal(SwapMakesRun);
		// After the clear, this reference compares equal to null, since the engine's == treats a
		// destroyed object as null.
		var cleared = Board.gems[6,0];
		Play("tap 5 0", "tap 5 1");
		Until(() => !self.blockInput);
		Assert.True(cleared == null);
		Assert.True(Lit(5, 0) && Lit(6, 0) && Lit(7, 0) && Lit(7, 1) && Lit(7, 2));
		// First run: 3 gems × 10 × combo 1 = 30; the chained run: 3 × 10 × 2 = 60; 90 in all.
		Assert.True(Board.combo >= 2 && Board.score >= 9 * config.SCORE_GEM);
		for(int x = 0; x < 8; x++)
			for(int y = 0; y < 8; y++) Assert.Equal(x, Board.gems[x,y].Position.x, 3);
	}

	[Fact]
	public void ASwapWithNoRunSlidesBackAndAFarTapSelectsAnew () {
		StartGame();
		Deal();
		var first = Board.gems[3,3];
		// (0, 0) and (3, 3) are not side by side, so the second tap only moves the selection.
		Play("tap 0 0", "tap 3 3");
		Assert.Equal(3, self.selection.Position.y, 3);
		Play("tap 3 4");
		Assert.Contains("sound: swap", output.ToString());
		Assert.Same(first, Board.gems[3,3]);
		Assert.Equal(3, first.Position.y, 3);
		Assert.Equal(0, Board.score);
	}

	[Fact]
	public void ADragOntoANeighbourSwaps () {
		StartGame();
		Deal(SwapMakesRun);
		Play("drag 5 0 5 1");
		Assert.True(Lit(6, 0));
	}

	[Fact]
	public void LightingTheLastTileClearsTheLevelUpToTheLast () {
		StartGame();
		for(int level = 1; level <= config.GAME_MAX_LEVEL; level++) {
			int score = Board.score;
			Deal(SwapMakesRun);
			// Every tile is lit except (5, 0), (6, 0) and (7, 0), which the swap's run then
			// lights.
			for(int x = 0; x < 8; x++)
				for(int y = 0; y < 8; y++) Board.background[x,y].BkgState = y > 0 || x < 5;
			Play("drag 5 0 5 1");
			Until(() => self.message.text.text == "Level clear");
			Assert.True(Board.score >= score + config.SCORE_LEVEL);
			if(level < config.GAME_MAX_LEVEL) {
				Until(() => self.message.text.text == "Level " + (level + 1) && !self.blockInput);
				// The shown level n is index n - 1, so after Level 1 the board loads with
				// LEVEL_TIME[1], which is 75 s.
				Assert.Equal(config.LEVEL_TIME[level], Board.levelTime);
			}
		}
		Play("wait 3");
		Assert.Equal("Level clear", self.message.text.text);
		Assert.Equal(config.GAME_MAX_LEVEL - 1, Board.Level);
	}

	[Fact]
	public void AFallThatLeavesNoMoveDealsTheBoardAgain () {
		StartGame();
		Deal();
		self.FinishedDestroy();
		Until(() => self.message.text.text == "No more moves" && !self.blockInput);
		Assert.False(Board.CheckDestroy());
		// At least one gem no longer fits the dealt pattern, so the board was dealt again.
		Assert.Contains(Board.gems.Cast<Gem>(), g => g.GemType != (g.x + 2 * g.y) % 6);
		Assert.All(Board.gems.Cast<Gem>(), g => Assert.Equal(g.x, g.Position.x, 3));
	}

	[Fact]
	public void TheHudFollowsTheGameAndTheTimerFillsWithTheLevelTime () {
		StartGame();
		Board.score = 120;
		// LEVEL_TIME[0] / 2 is 45 s, or 1350 frames, so the timer stands near half of 360 degrees.
		Play("wait " + config.LEVEL_TIME[0] / 2);
		Assert.Equal("120", self.score.text);
		Assert.Equal("1", self.level.text);
		Assert.InRange(self.timerS.currentAngle, 170, 190);
		Play("wait " + config.LEVEL_TIME[0] / 2);
		Assert.Equal(360, self.timerS.currentAngle);
	}

	[Fact]
	public void VolumeMutesTheSoundsAndSwapsTheIconUntilPressedAgain () {
		Play("tap 3 3", "press START", "press VOLUME", "tap 0 0");
		Assert.Equal("sound off", self.soundObj.renderer.material.name);
		Assert.DoesNotContain("sound: click", output.ToString());
		Play("press VOLUME", "tap 0 0");
		Assert.Equal("sound on", self.soundObj.renderer.material.name);
		Assert.Contains("sound: click", output.ToString());
	}

	[Fact]
	public void InstructionsPauseTheGameUntilStartGoesOn () {
		StartGame();
		var board = Board.GemsHolder;
		Play("press INSTRUCTIONS", "tap 0 0");
		Assert.True(self.pause && self.Instructions.activeInHierarchy);
		Assert.Equal(1000, self.selection.Position.x);
		Play("press START", "tap 0 0");
		Assert.False(self.Instructions.activeInHierarchy);
		Assert.Same(board, Board.GemsHolder);
		Assert.Equal(0, self.selection.Position.x, 3);
	}

	[Fact]
	public void WhenTimeRunsOutTheGameIsOverAndTheScoreIsSaved () {
		StartGame();
		Board.score = 70;
		Play("wait " + config.LEVEL_TIME[0], "tap 0 0");
		Assert.Equal("Game over", self.message.text.text);
		Assert.True(self.message.gameOverPanel.activeInHierarchy);
		Assert.Contains("sound: game over", output.ToString());
		Assert.Equal(1000, self.selection.Position.x);
		self = Scene.Build();
		Assert.Equal(new KeyValuePair<string, int>("Level 1", 70), self.leaderboard.entries.Single());
	}

	// The time runs out while gems fall: the old fall must leave the new board whole.
	[Fact]
	public void PlayAgainLoadsLevelOneWithANewScore () {
		StartGame();
		Deal(SwapMakesRun);
		// Touches alone plays no extra second, so Until can stop while the first gems are still
		// falling.
		Scene.Touches(new Vector3(5, 0, 0), new Vector3(5, 1, 0), true);
		Until(() => Board.fallingGems.Count > 0);
		// Setting main's time to the level time runs the clock out on the next frame, in the
		// middle of the fall.
		self.time = Board.levelTime;
		PlayerLoop.Frame();
		Play("press PLAY_AGAIN");
		Assert.False(self.message.gameOverPanel.activeInHierarchy || self.pause);
		Assert.Equal(0, Board.score);
		// Run's second after the press is 1/90 of level one's 90 s, about 4 degrees.
		Assert.InRange(self.timerS.currentAngle, 1, 10);
		Assert.All(Board.gems.Cast<Gem>(), g => Assert.True(g != null));
	}

	[Fact]
	public void HomeGoesBackToTheMenuAndANewGameCanStart () {
		Play("tap 3 3", "press START", "wait " + config.LEVEL_TIME[0], "press HOME");
		Assert.Equal(Menu.MenuState.MAINMENU, self.gemM.menuState);
		Assert.True(Board.GemsHolder == null);
		Assert.False(self.message.gameOverPanel.activeInHierarchy);
		StartGame();
		Assert.Equal("Level 1", self.message.text.text);
		Assert.Equal(0, Board.gems[0,0].Position.x, 3);
	}

	[Fact]
	public void RunsAreFoundAcrossDownCrossingAndAtTheEdges () {
		StartGame();
		// Two edge runs, one along y at x = 0 and one along x at y = 0, and a cross of two runs
		// through (3, 4): 11 cells, scored 11 × 10 × combo 1 = 110.
		var runs = new[] { (0, 5, 0), (0, 6, 0), (0, 7, 0), (5, 0, 0), (6, 0, 0), (7, 0, 0), (3, 3, 0), (3, 4, 0), (3, 5, 0), (2, 4, 0), (4, 4, 0) };
		Deal(runs);
		Assert.True(Board.CheckDestroy());
		// destroyingGems come in grid order, x first and then y, hence the sort key x × 8 + y.
		Assert.Equal(runs.Select(r => Board.gems[r.Item1, r.Item2]).OrderBy(g => g.x * 8 + g.y), Board.destroyingGems);
		Assert.Equal(runs.Length, Board.background.Cast<BackgroundBlock>().Count(b => b.BkgState));
		Assert.Equal(runs.Length * config.SCORE_GEM, Board.score);
	}

	// The first move is a swap across only, the second one down only.
	[Fact]
	public void MovesAreSwapsOfSideBySideCellsThatMakeARun () {
		StartGame();
		Deal();
		Assert.False(Board.GetHasMoves());
		Deal((0, 1, 0));
		Assert.True(Board.GetHasMoves());
		Deal((0, 0, 5), (0, 1, 5));
		Assert.True(Board.GetHasMoves());
		// Rounding absorbs the float error: |2.0000002 - 3| rounds to 1 and |3 - 2.9999998| to 0,
		// a sum of 1; (2, 3) to (3, 4) sums to 2.
		Assert.True(Board.getAreAdjacent(2.0000002f, 3, 3, 2.9999998f));
		Assert.False(Board.getAreAdjacent(2, 3, 3, 4));
	}

	[Fact]
	public void NewGemsFillEveryCellAfterAClear () {
		StartGame();
		// These holes leave 15 gems to move, new ones included: 8 in line y = 0, 1 in y = 7 and 6
		// in y = 4.
		foreach(var (x, y) in new[] { (7, 0), (3, 0), (0, 7), (4, 4), (5, 4) }) {
			UnityEngine.Object.Destroy(Board.gems[x,y]);
			Board.gems[x,y] = null;
		}
		Board.CreateNewGems();
		for(int x = 0; x < 8; x++)
			for(int y = 0; y < 8; y++) Assert.True(Board.gems[x,y] != null && Board.gems[x,y].x == x && Board.gems[x,y].y == y);
		Assert.Equal(15, Board.fallingGems.Count);
		Assert.All(Board.fallingGems, g => Assert.Equal(g.x, g.to.x));
	}

	[Fact]
	public void ADragThatBeginsOnAButtonSelectsNoGem () {
		StartGame();
		// The drag begins on VOLUME, so it works as a press that turns the sound off, and no gem
		// is selected.
		Scene.Touches(self.buttons[3].Position, new Vector3(7, 7, 0), true);
		Assert.Equal(1000, self.selection.Position.x);
		Assert.False(self.audioM.AudioOn);
	}

	[Fact]
	public void TheLeaderboardKeepsTheBestFirstForTheNextStart () {
		self.leaderboard.SubmitScore("Level 1", 50);
		self.leaderboard.SubmitScore("Level 3", 200);
		self.leaderboard.SubmitScore("Level 2", 120);
		self = Scene.Build();
		Assert.Equal(new[] { "Level 3", "Level 2", "Level 1" }, self.leaderboard.entries.Select(e => e.Key));
	}

	[Fact]
	public void TheStartPlaysAGameTypedOnStandardInput () {
		// jump is not a command, and x = 8 is off the 8-wide board; ReadLine's null at the end of
		// input stops the loop.
		Console.SetIn(new StringReader("tap 3 3\npress START\njump\ntap 8 0\n"));
		typeof(Scene).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
		Assert.Contains("message: Level 1", output.ToString());
		Assert.Contains("unknown command: jump", output.ToString());
		Assert.Contains("no such cell on the board: tap 8 0", output.ToString());
	}
}
