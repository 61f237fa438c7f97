using UnityEngine;
using System.Collections.Generic;

namespace GamePlay.Game {
	/// <summary>
	/// The board: gems[x, y] rests at world position (x, y) and gems fall toward higher x.
	/// </summary>
	public class Game {
		public int gridX = config.GRID_X;
		public int gridY = config.GRID_Y;
		public Gem[,] gems;
		public BackgroundBlock[,] background;
		public GameObject BackgroundHolder;
		public GameObject GemsHolder;

		public int level;
		public int Level { get { return level; } }
		public float levelTime;
		public int score;
		public int combo;

		public List<Gem> destroyingGems = new List<Gem>();
		public List<Gem> fallingGems = new List<Gem>();

		private System.Random random = new System.Random();

		/// <summary>
		/// Lays a dark tile under every cell and a gem ten units to its left, for MoveInitialGems to slide in.
		/// Level 0 begins a new game. No gem of the old board falls or goes any more.
		/// </summary>
		public void LoadLevel (int n) {
			level = n;
			fallingGems.Clear();
			destroyingGems.Clear();
			if(n == 0) {
				score = 0;
				combo = 0;
			}
			levelTime = config.LEVEL_TIME[n];
			BackgroundHolder = new GameObject("BackgroundHolder");
			GemsHolder = new GameObject("GemsHolder");
			gems = new Gem[gridX, gridY];
			background = new BackgroundBlock[gridX, gridY];
			for(int x = 0; x < gridX; x++) {
				for(int y = 0; y < gridY; y++) {
					var block = (GameObject)Object.Instantiate(main.self.gemR.backgroundBlock, new Vector3(x, y, 0), Quaternion.identity);
					block.transform.parent = BackgroundHolder.transform;
					background[x,y] = block.GetComponent<BackgroundBlock>();
					background[x,y].BkgState = false;
					gems[x,y] = NewGem(new Vector3(x - 10, y, -1));
					gems[x,y].x = x;
					gems[x,y].y = y;
				}
			}
			GenerateInialGems();
		}

		private Gem NewGem (Vector3 position) {
			var gem = (GameObject)Object.Instantiate(Resources.Load("Gem"), position, Quaternion.identity);
			gem.transform.parent = GemsHolder.transform;
			return gem.GetComponent<Gem>();
		}

		// Every gem a random type, with no run of three ready.
		public void GenerateInialGems () {
			for(int x = 0; x < gridX; x++) {
				for(int y = 0; y < gridY; y++) {
					int type;
					do {
						type = random.Next(config.MAX_GEM_TYPES);
					} while((x >= 2 && gems[x-1,y].GemType == type && gems[x-2,y].GemType == type)
						|| (y >= 2 && gems[x,y-1].GemType == type && gems[x,y-2].GemType == type));
					gems[x,y].GemType = type;
				}
			}
		}

		private int[,] Types () {
			var types = new int[gridX, gridY];
			for(int x = 0; x < gridX; x++)
				for(int y = 0; y < gridY; y++)
					types[x,y] = gems[x,y] == null ? -1 : gems[x,y].GemType;
			return types;
		}

		// Marks every cell in a run of three or more of one type, across or down.
		private bool[,] Runs (int[,] types) {
			var run = new bool[gridX, gridY];
			for(int x = 0; x < gridX; x++) {
				for(int y = 0; y < gridY; y++) {
					int type = types[x,y];
					if(type < 0) continue;
					if(x + 2 < gridX && types[x+1,y] == type && types[x+2,y] == type)
						run[x,y] = run[x+1,y] = run[x+2,y] = true;
					if(y + 2 < gridY && types[x,y+1] == type && types[x,y+2] == type)
						run[x,y] = run[x,y+1] = run[x,y+2] = true;
				}
			}
			return run;
		}

		/// <summary>
		/// Sends every gem in a run to destroyingGems, lights the tiles under them and scores them with the combo.
		/// The gems' x/y are written from their cells, since SwapGems swaps grid slots only.
		/// </summary>
		public bool CheckDestroy () {
			bool[,] run = Runs(Types());
			var found = new List<Gem>();
			for(int x = 0; x < gridX; x++)
				for(int y = 0; y < gridY; y++)
					if(run[x,y]) found.Add(gems[x,y]);
			if(found.Count == 0) return false;

			for(int x = 0; x < gridX; x++) {
				for(int y = 0; y < gridY; y++) {
					gems[x,y].x = x;
					gems[x,y].y = y;
					if(run[x,y]) background[x,y].BkgState = true;
				}
			}
			destroyingGems.Clear();
			destroyingGems.AddRange(found);
			combo++;
			score += found.Count * config.SCORE_GEM * combo;
			main.self.StartCoroutine(main.self.OnDestroyTime());
			return true;
		}

		/// <summary>
		/// In each line along x the gems left shift toward higher x over the empty cells, and new gems enter from
		/// the left; every moving gem goes into fallingGems with its new cell.
		/// </summary>
		public void CreateNewGems () {
			for(int y = 0; y < gridY; y++) {
				int free = gridX - 1;
				for(int x = gridX - 1; x >= 0; x--) {
					if(gems[x,y] == null) continue;
					if(x != free) {
						gems[free,y] = gems[x,y];
						gems[x,y] = null;
						Fall(free, y);
					}
					free--;
				}
				for(int x = free; x >= 0; x--) {
					gems[x,y] = NewGem(new Vector3(x - free - 1, y, -1));
					gems[x,y].GemType = random.Next(config.MAX_GEM_TYPES);
					Fall(x, y);
				}
			}
		}

		private void Fall (int x, int y) {
			gems[x,y].x = x;
			gems[x,y].y = y;
			gems[x,y].to = new Vector3(x, y, -1);
			fallingGems.Add(gems[x,y]);
		}

		public bool GetHasMoves () {
			int[,] types = Types();
			for(int x = 0; x < gridX; x++) {
				for(int y = 0; y < gridY; y++) {
					if(x + 1 < gridX && MakesRun(types, x, y, x + 1, y)) return true;
					if(y + 1 < gridY && MakesRun(types, x, y, x, y + 1)) return true;
				}
			}
			return false;
		}

		private bool MakesRun (int[,] types, int x1, int y1, int x2, int y2) {
			int type = types[x1,y1];
			types[x1,y1] = types[x2,y2];
			types[x2,y2] = type;
			bool made = false;
			foreach(bool cell in Runs(types)) made |= cell;
			types[x2,y2] = types[x1,y1];
			types[x1,y1] = type;
			return made;
		}

		// Two cells side by side, not diagonal; the positions may carry float error.
		public bool getAreAdjacent (float x1, float y1, float x2, float y2) {
			return System.Math.Round(System.Math.Abs(x1 - x2)) + System.Math.Round(System.Math.Abs(y1 - y2)) == 1;
		}
	}
}
