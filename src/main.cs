/*
 * Runs a match-three round in Unity. Single touches become either button presses or gem
 * selections, and two adjacent selected gems are swapped. A chain of coroutines then animates
 * swaps, removals, falls, level intros and reshuffles. The shared flags pause and blockInput gate
 * gem input; blockInput is set while swap and intro animations run, and cleared when an unswap or
 * intro ends or when a fall settles with nothing left pending. LevelTime runs beside each level
 * and ends it through levelClear or GameOver, while game holds the gems and background grids these
 * coroutines rewrite.
 */
using UnityEngine;
using System.Collections;

public class main : MonoBehaviour { 
	public Button[] buttons;
	
	/// <summary>
	/// Gem hit by the latest gameplay raycast; obj2 below keeps the earlier selected gem, if there
	/// is one.
	/// </summary>
	private BaseObject obj;
	public BaseObject selection;
	public Texture2D[] gemTextures;
	
	public bool pause = true;
	
	/// <summary>
	/// Set in Awake so other components can reach this instance before any Start runs.
	/// </summary>
	public static main self;
	public resources gemR;
	public Menu gemM;
	public Interface.Rects.RectangleManager gemD;
	public SoundManger audioM;
	public GamePlay.Game.Game game;
	public Message message;
	public GameObject Instructions;
	
	public int AdCount;
	
	
	
	public Scores leaderboard;
	/// <summary>
	/// Bit masks for physics layers 8 and 9, so each raycast hits only menu buttons or only board
	/// objects.
	/// </summary>
	int menuLayer = 1 << 8;
	int gameLayer = 1 << 9;
	Ray    ray; 
	RaycastHit hit;
	
	private BaseObject obj2;
	public bool blockInput;
	public bool gameStart;
	private bool soundState;
	public Material[] soundMaterials;
	public GameObject soundObj;
	
	/// <summary>
	/// NONE means no button is held; OnTouchDown sets it and OnTouchUp fires the click and clears
	/// it.
	/// </summary>
	public Button.ButtonType buttonFocused = Button.ButtonType.NONE;
	
	Vector3 lastPos = Vector3.zero;
	
	private Touch touch;
	
	void Awake () {
		
		// Creates the MoPub prefab only when no clone of it exists yet, so reloading the scene
		// keeps a single instance.
		GameObject MoPubGO = GameObject.Find("MoPub(Clone)");
		if(MoPubGO == null) {
			Instantiate(Resources.Load("MoPub"));
		}
		
		
		self = this;
		gemR = new resources();
		gemR.LoadAll();
		gemM = gameObject.GetComponent<Menu>();
		gemD = new Interface.Rects.RectangleManager();
		
		leaderboard = new Scores();
		leaderboard.Load();
	}

	void Start () {
		// Selection marker starts parked at (1000,1000,0), the same spot used to hide it after a
		// swap.
		selection = ((GameObject)Instantiate(Resources.Load("Selection"), new Vector3(1000,1000,0), Quaternion.identity)).GetComponent<BaseObject>();
		// game is created here rather than in Awake, so it is null until Start has run.
		game = new GamePlay.Game.Game();
	}
	
	private bool down;
	private bool move;
	
	void OnTouchDown ()
	{
		ray = camera.ScreenPointToRay (Input.mousePosition);
		
		// Board gems are tried first, and only while neither blockInput nor pause is set;
		// otherwise the tap falls through to the menu layer. With a gem already held, an adjacent
		// tap swaps the two and clears the selection, and any other tap makes the new gem the held
		// one.
		if(!blockInput && !pause && Physics.Raycast (ray, out hit, camera.far, gameLayer)) {
			obj = hit.transform.gameObject.GetComponent<BaseObject>();
			selection.Position = obj.Position;
			if(obj2 != null) {
				if(game.getAreAdjacent(obj.Position.x, obj.Position.y, obj2.Position.x, obj2.Position.y)) {
					audioM.Play(SoundManger.Audio.SWAP);
					StartCoroutine(SwapGems(obj, obj2));
					selection.Position = new Vector3(1000,1000,0);
					obj2 = null;
				} else {
					audioM.Play(SoundManger.Audio.CLICK);
					obj2 = obj;
				}
			} else {
				audioM.Play(SoundManger.Audio.CLICK);
				obj2 = obj;
			}
			down = true;
		} else if(Physics.Raycast (ray, out hit, camera.far, menuLayer)) {
			obj = hit.transform.gameObject.GetComponent<BaseObject>();
			// The hit object is cast to Button; the press is only recorded here and acted on at
			// release.
			OnClickDown((obj as Button).ID);
			// Scaling by 1.2 is press feedback; OnTouchUp sets the scale back to one.
			obj.LocalScale = obj.LocalScale * 1.2f;
		}
	}

	
	void OnClickDown (Button.ButtonType ID) {
		buttonFocused = ID;
	}
	
	void OnClickUP (Button.ButtonType ID) {
		switch(ID) {
			case Button.ButtonType.PLAY_AGAIN:
				message.HideGameOver();
				StartCoroutine(ShowPlayAgain());
				pause = false;
				break;
			case Button.ButtonType.HOME:
				gemM.menuState = Menu.MenuState.MAINMENU;
				message.HideGameOver();
				pause = false;
				// Gem and tile objects are destroyed before their holders, and the board is left
				// empty for the next START, which gameStart false lets load a new one.
				gameStart = false;
				for(int i = 0; i < game.gridX; i++) {
					for(int j = 0; j < game.gridY; j++) {
						if(game.gems[i,j] == null) continue;
						Destroy(game.gems[i,j]);
					}
				}
				for(int i = 0; i < game.gridX; i++) {
					for(int j = 0; j < game.gridY; j++) {
						if(game.background[i,j] == null) continue;
						Destroy(game.background[i,j]);
					}
				}
				Destroy(game.BackgroundHolder);
				Destroy(game.GemsHolder);
				break;
			case Button.ButtonType.START:
				Instructions.SetActive(false);
				pause = false;
				// START after the instructions screen only unpauses; a new level 0 is loaded only
				// when no game is running.
				if(!gameStart) {
					game.LoadLevel(0);
					StartCoroutine(MoveInitialGems());
					message.ShowLevel(game.Level+1);
					StartCoroutine(LevelTime());
					gameStart = true;
				}
				break;
			case Button.ButtonType.VOLUME:
				// soundState true means muted, which turns audio off and shows material 1; unmuted
				// shows material 0.
				soundState = !soundState;
				audioM.AudioOn = !soundState;
				soundObj.renderer.material = soundMaterials[soundState?1:0];
				break;
			case Button.ButtonType.INSTRUCTIONS:
				// Pausing stops board raycasts in OnTouchDown and OnTouchMove while instructions
				// are shown.
				pause = true;
				Instructions.SetActive(true);
				break;
			
		}
		
		Debug.Log("Click on " + ID);
	}
	
	void OnTouchUp ()
	{
		down = false;
		move = false;
		if(buttonFocused != Button.ButtonType.NONE)
		{
			OnClickUP(buttonFocused);
			// Restores the scale of the released button and clears the focus once it is found.
			foreach(Button b in buttons) {
				if(b.ID == buttonFocused) {
					b.LocalScale = Vector3.one;
					buttonFocused = Button.ButtonType.NONE;
				}
			}	
		}	
	}

	void OnTouchMove () {
		// A held button blocks drag selection, so sliding off a button cannot also pick a gem.
		if(buttonFocused != Button.ButtonType.NONE)
		{
			return;
		}
		
		ray = camera.ScreenPointToRay(lastPos);
		
		// Dragging onto a gem runs the same select-or-swap rule as a tap, so swiping from a held
		// gem to its neighbour swaps them.
		if(!blockInput && !pause && Physics.Raycast(ray, out hit, camera.far, gameLayer)) 
		{
			obj = hit.transform.gameObject.GetComponent<BaseObject>();
			selection.Position = obj.Position;
			if(obj2 != null) {
				if(game.getAreAdjacent(obj.Position.x, obj.Position.y, obj2.Position.x, obj2.Position.y)) {
					audioM.Play(SoundManger.Audio.SWAP);
					StartCoroutine(SwapGems(obj, obj2));
					selection.Position = new Vector3(1000,1000,0);
					obj2 = null;
				} else {
					audioM.Play(SoundManger.Audio.CLICK);
					obj2 = obj;
				}
			} else {
				audioM.Play(SoundManger.Audio.CLICK);
				obj2 = obj;
			}
			down = false;
			move = true;
		}
	}
	
	public void HandleTouch()
	{
		// Only single-finger input is handled; with two or more touches every phase is ignored.
		if (Input.touchCount == 1) 
		{
			touch = Input.GetTouch (0);
			
			if (touch.phase == TouchPhase.Began) 
			{
				lastPos = touch.position;
				OnTouchDown();
			}
			else if ((touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary) && Vector3.Distance(lastPos, touch.position) > 20) 
			{
				lastPos = Input.mousePosition;
				OnTouchMove();
			}
			else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) 
			{
				OnTouchUp();
			}
		}
	}
	
	void Update () 
	{
		
		// Touch input is read only while the menu is in the INGAME state.
		if(gemM.menuState == Menu.MenuState.INGAME)
			HandleTouch();
	}


	
	void LateUpdate()
	{
		// Level is shown 1-based, so level 0 displays as 1.
		level.text = "" + (self.game.level+1);
		score.text = "" +self.game.score;
	}
	
	public timpScript timerS;
	
	public TextMesh score;
	public TextMesh level;
	public float time;
	
	public bool levelClear;
	
	//Moniteaza timpul si te trimite la game over cand ajunge la final
	public IEnumerator LevelTime ()
	{
		time = 0;
		// LevelTime counts up to game.levelTime seconds, checking levelClear every frame. A
		// cleared level stops the timer without a game over; running out of time calls GameOver.
		timerS.StartTimer(game.levelTime / 180f);
		while(time < game.levelTime) {
			time += Time.deltaTime;
			if (levelClear) 
			{
				timerS.KillIt();
				break;
			}
			yield return (null);
		}
		if(!levelClear)
		{	
			GameOver();
			timerS.KillIt();
		}
	}
	
	//Animatie pentru pietricelele distruse
	public IEnumerator  OnDestroyTime() {
	    float startTime = Time.time;
	    float time = Time.time;
	    float ratio = 0;
		while(ratio < 1) 
		{
			time += Time.deltaTime;
			// Each frame adds the total elapsed time, not the frame time, so the animation speeds
			// up. With frames of 0.1 s and GEMS_DESTROYTIME of 1, ratio goes 0.1, 0.3, 0.6, 1.0
			// and ends after four frames.
			ratio += (time - startTime) / config.GEMS_DESTROYTIME;
			if(ratio > 1) ratio = 1;
			for(int i = 0; i < game.destroyingGems.Count; i++) 
			{
				game.destroyingGems[i].LocalScale = new Vector3(1-ratio, 1-ratio,0);
				game.destroyingGems[i].EulerAngles = new Vector3(0,0,ratio * config.GEMS_DESTROYROTATE);
			}
			yield return null;
		}
		
		FinishedDestroy();
	}
	
	private Vector3 pos;
	
	//Si incep sa cada.
	public void FinishedDestroy ()
	{
		// Each gem that finished its destroy animation is removed from the grid before
		// CreateNewGems refills it.
		for(int i = 0; i < game.destroyingGems.Count; i++)
		{
			int x = game.destroyingGems[i].x;
			int y = game.destroyingGems[i].y;
			Destroy(game.gems[x,y]);
			game.gems[x,y] = null;
		}
		
		game.CreateNewGems();
		
		StartCoroutine(OnFallTime());
	}
	
	
	
	private IEnumerator OnFallTime ()
	{
		float time = 0;
		float distance = 0;
		var fallingGems = game.fallingGems;
		while(true)
		{
			time += Time.deltaTime;
			// distance is the total time so far, so each frame moves the gem farther than the
			// last, giving an accelerating fall along +x.
			distance = time;
			for(int i = 0; i < fallingGems.Count; i++)	
			{
				pos = fallingGems[i].Position;
				pos.x += distance;
				fallingGems[i].Position = pos;
				
				// A gem that reaches or passes its target x is snapped to it, written back into
				// the grid at its own x,y and dropped from the list; i-- keeps the next gem from
				// being skipped.
				if(fallingGems[i].Position.x >= fallingGems[i].to.x)
				{
					//oprim pietricica in destinatie
					game.gems[fallingGems[i].x, fallingGems[i].y] = fallingGems[i];
					pos = fallingGems[i].Position;
					pos.x = fallingGems[i].to.x;
					fallingGems[i].Position = pos;
					fallingGems.RemoveAt(i);
					i--;
				} 
			}
			// The yield comes before the empty check, so at least one frame passes even when
			// nothing is falling.
			yield return null;
			if(fallingGems.Count == 0)
				break;
		}
		
		// Short-circuit order matters: CheckWin runs only when nothing new is destroyed, and
		// CheckNoMoreMoves only when the level is not won. Input stays blocked if any returns
		// true, and the win and reshuffle checks then start their own coroutines.
		if(!game.CheckDestroy() && !CheckWin() && !CheckNoMoreMoves())
			blockInput = false;
	}
	
	public IEnumerator SwapGems (BaseObject first, BaseObject second)
	{	
		blockInput = true;//Blochez input-ul cand schimb pietricele
		float timp = 0;
		//Animatia de schimbare a pietricelelor
		var oldPos = first.Position;
		var newPos = second.Position;
		while(timp < config.GEMS_SWAPTIME) {
			timp += Time.deltaTime;
			// Vector3.Lerp clamps t at 1, so a last frame that passes GEMS_SWAPTIME still ends
			// exactly on the target.
			first.Position = Vector3.Lerp(oldPos, newPos, timp/config.GEMS_SWAPTIME);
			second.Position = Vector3.Lerp(newPos, oldPos, timp/config.GEMS_SWAPTIME);
			yield return null;
		}
		//Logic..
		Gem gem = game.gems[(first as Gem).x,(first as Gem).y] ;
		game.gems[(first as Gem).x, (first as Gem).y] = game.gems[(second as Gem).x, (second as Gem).y];
		game.gems[(second as Gem).x, (second as Gem).y] = gem;
		game.combo = 0;
		//In cazul in care nu am distrus nimic, revenim la pozitiile initiale.
		if(!game.CheckDestroy()) {
			yield return StartCoroutine(UnswapGems(first, second));
		}
	}
	
	private IEnumerator UnswapGems(BaseObject first, BaseObject second)
	{
		float timp = 0;
		// Positions are read again here, so each gem moves back from where the swap left it.
		var oldPos = first.Position;
		var newPos = second.Position;
		while(timp < config.GEMS_SWAPTIME) {
			timp += Time.deltaTime;
			first.Position = Vector3.Lerp(oldPos, newPos, timp/config.GEMS_SWAPTIME);
			second.Position = Vector3.Lerp(newPos, oldPos, timp/config.GEMS_SWAPTIME);
			yield return null;
		}
		
		//Logic
		Gem gem = game.gems[(first as Gem).x,(first as Gem).y] ;
		game.gems[(first as Gem).x, (first as Gem).y] = game.gems[(second as Gem).x, (second as Gem).y];
		game.gems[(second as Gem).x, (second as Gem).y] = gem;
		//Repornesc input-ul.
		blockInput = false;
	}
	
	
	public IEnumerator MoveInitialGems ()
	{
		float timp = 0;
		blockInput = true;
		float maxDistance = 10;
		float distance = 0;
		float acumulatedDistance = 0;
		while(acumulatedDistance < maxDistance) //simulam curba de acceleratie
		{
			timp += Time.deltaTime;
			// The step grows with the square of elapsed time, and the running total is capped at
			// maxDistance. For example, a total of 9.6 plus a step of 0.7 gives 10.3, so that step
			// is cut by 0.3 to 0.4. Every gem therefore moves exactly 10 units along +x.
			distance = config.GEMS_ACCELERATION * timp * timp;
			acumulatedDistance += distance;
			if(acumulatedDistance > maxDistance)  {
				distance -= acumulatedDistance - maxDistance;
			}
			for(int i = 0 ; i < game.gridX; i++)
			{
				for(int j = 0; j < game.gridY; j++)
				{
					if(game.gems[i,j] == null) continue;
					pos = game.gems[i,j].Position;
					pos.x += distance;
					game.gems[i,j].Position = pos;
				}
			}
			yield return null;
		}
		blockInput = false;
	}
	
	public bool CheckWin()
	{
		for(int i = 0; i < game.gridX; i++)
		{
			for(int j = 0; j < game.gridY; j++)
			{
				// Empty cells are skipped; the level is won only when every present background
				// cell has BkgState true.
				if(game.background[i,j] == null) continue;
				if(!game.background[i,j].BkgState) return false;
			}
		}
		//am castigat
		game.score += config.SCORE_LEVEL;
		// levelClear makes the running LevelTime stop its timer instead of calling GameOver.
		levelClear = true;
		
		audioM.Play(SoundManger.Audio.LEVEL_CLEAR);
		
		StartCoroutine(OnLevelClear());
		return true;
	}
	
	//Animatie pentru nivelul terminat
	IEnumerator OnLevelClear() 
	{
	    float startTime = Time.time;
	    float time = Time.time;
	    float ratio = 0;
		while(ratio < 1) 
		{
			time += Time.deltaTime;
			// Uses the same accelerating ratio as OnDestroyTime, but shrinks and spins every gem
			// on the board.
			ratio += (time - startTime) / config.GEMS_DESTROYTIME;
			if(ratio > 1) ratio = 1;
			for(int i = 0 ; i < game.gridX; i++)
			{
				for(int j = 0; j < game.gridY; j++)
				{
					if(game.gems[i,j] == null) continue;
					game.gems[i,j].LocalScale = new Vector3(1-ratio, 1-ratio,0);
					game.gems[i,j].EulerAngles = new Vector3(0,0,ratio * config.GEMS_DESTROYROTATE);
				}
			}
			yield return null;
		}
		
		for(int i = 0 ; i < game.gridX; i++)
		{
			for(int j = 0; j < game.gridY; j++)
			{
				if(game.gems[i,j] == null) continue;
				Destroy(game.gems[i,j]);
			}
		}
		
		message.ShowLevelClear();
		StartCoroutine(StartNextLevel());
	}
	
	//Porneste nivelul urmator, daca nu suntem pe ultimul nivel
	public IEnumerator StartNextLevel()
	{
		for(int i = 0 ; i < game.gridX; i++)
		{
			for(int j = 0; j < game.gridY; j++)
			{
				if(game.background[i,j] == null) continue;
				Destroy(game.background[i,j]);
			}
		}
		
		yield return null;
		// On the last level the coroutine stops here with the board cleared and no new timer
		// started.
		if(game.Level+1 == config.GAME_MAX_LEVEL)
		{
			yield return null;
		} else {
			
			Destroy(game.BackgroundHolder);
			Destroy(game.GemsHolder);
			
			game.LoadLevel(game.Level + 1);
			// The level message and new timer wait for the intro slide to finish. levelClear must
			// be false before LevelTime starts, or that loop would exit on its first frame.
			yield return StartCoroutine(MoveInitialGems());
			message.ShowLevel(game.Level+1);
			levelClear = false;
			StartCoroutine(LevelTime());
		}
		
	}
	
	//Apelat cand GameOver
	public void GameOver ()
	{
		message.ShowGameOver();
		audioM.Play(SoundManger.Audio.GAMEOVER);
		// pause blocks board raycasts, so only menu buttons answer until play resumes.
		pause = true;
		// The score is submitted under a 1-based level label.
		leaderboard.SubmitScore("Level " + (game.level+1), game.score);
	}
	
	
	IEnumerator ShowPlayAgain ()
	{
		message.HideGameOver();
		for(int i = 0; i < game.gridX; i++) {
			for(int j = 0; j < game.gridY; j++) {
				if(game.background[i,j] == null) continue;
				Destroy(game.background[i,j]);
			}
		}
		
		Destroy(game.BackgroundHolder);
		Destroy(game.GemsHolder);
		// Restarts from level 0 and waits for the intro slide before showing the message and
		// starting the timer.
		game.LoadLevel(0);
		yield return StartCoroutine(MoveInitialGems());
		message.ShowPlayAgain();
		
		StartCoroutine(LevelTime());
		blockInput = false;
	}
	
	
	public bool CheckNoMoreMoves()
	{
		if(game.GetHasMoves()) return false;
		// Returning true keeps OnFallTime from releasing input; input comes back when the
		// reshuffle's MoveInitialGems ends.
		StartCoroutine(OnNoMoreMovesTime());
		return true;
	}
	
	IEnumerator OnNoMoreMovesTime ()
	{		
		var distance = 0f;
		while(distance < 1) //simulam curba de acceleratie
		{
			// The per-frame step is the running total, so the board accelerates off along +x for
			// about one second.
			distance += Time.deltaTime;
			for(int i = 0 ; i < game.gridX; i++)
			{
				for(int j = 0; j < game.gridY; j++)
				{
					if(game.gems[i,j] == null) continue;
					pos = game.gems[i,j].Position;
					pos.x += distance;
					game.gems[i,j].Position = pos;
				}
			}
			yield return null;
		}
		
		for(int i = 0 ; i < game.gridX; i++)
		{
			for(int j = 0; j < game.gridY; j++)
			{
				if(game.gems[i,j] == null) continue;
				// Each gem is placed 10 units back along x, the exact distance MoveInitialGems
				// moves it, so it comes to rest at column i.
				game.gems[i,j].Position = new Vector3(i-10, j, -1);
				game.gems[i,j].to = new Vector3(i-10, j, -1);
				game.gems[i,j].GemType = -1;
			}
		}
		game.GenerateInialGems();
		StartCoroutine(MoveInitialGems());
		StartCoroutine(OnNoMoreMovesGem());
	}
	
	IEnumerator OnNoMoreMovesGem () 
	{
		message.ShowNoMoreMoves();
		yield break;
		
	}
}
