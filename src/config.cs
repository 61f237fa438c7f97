/// <summary>
/// The game's settings; times are in seconds.
/// </summary>
public static class config {
	public const int GRID_X = 8;
	public const int GRID_Y = 8;
	// resources.LoadAll picks this many different gem materials out of seven.
	public const int MAX_GEM_TYPES = 6;
	public const float GEMS_SWAPTIME = 0.2f;
	// OnDestroyTime's step grows each frame: 2 shrinks the gems away in about 0.37 s.
	public const float GEMS_DESTROYTIME = 2f;
	public const float GEMS_DESTROYROTATE = 180f;
	// 2 slides a new board in in about 0.8 s.
	public const float GEMS_ACCELERATION = 2f;
	// Each destroyed gem scores SCORE_GEM times the combo.
	public const int SCORE_GEM = 10;
	public const int SCORE_LEVEL = 1000;
	public const int GAME_MAX_LEVEL = 3;
	public static readonly float[] LEVEL_TIME = { 90f, 75f, 60f };
}
