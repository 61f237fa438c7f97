namespace Interface.Rects {
	/// <summary>
	/// main creates it; nothing in the game calls on it.
	/// </summary>
	public class RectangleManager {
	}
}
