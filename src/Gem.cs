using UnityEngine;

public class Gem : BaseObject {
	// The cell the gem stands in, and where a falling gem comes to rest.
	public int x;
	public int y;
	public Vector3 to;

	private int gemType = -1;

	/// <summary>
	/// -1 is no type; a type shows its material from main.self.gemR.gemTypes.
	/// </summary>
	public int GemType {
		get { return gemType; }
		set {
			gemType = value;
			if(value >= 0) renderer.material = (Material)main.self.gemR.gemTypes[value];
		}
	}
}
