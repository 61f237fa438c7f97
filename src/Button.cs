/// <summary>
/// A BaseObject tagged by ID, whose name is also how the host finds it.
/// </summary>
public class Button : BaseObject {
	public enum ButtonType { NONE, PLAY_AGAIN, HOME, START, VOLUME, INSTRUCTIONS }

	public ButtonType ID;
}
