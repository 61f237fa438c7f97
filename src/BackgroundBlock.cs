using UnityEngine;

public class BackgroundBlock : BaseObject {
	private bool bkgState;

	/// <summary>
	/// false is a dark tile, true a lit one, shown with main.self.gemR.bkgStates[0] or [1].
	/// </summary>
	public bool BkgState {
		get { return bkgState; }
		set {
			bkgState = value;
			renderer.material = (Material)main.self.gemR.bkgStates[value ? 1 : 0];
		}
	}
}
