/*
 * Position, scale and Euler angles read and write the object's Transform directly; gems, tiles,
 * buttons and the selection share this base.
 */
using UnityEngine;

public class BaseObject : MonoBehaviour {
	public Vector3 Position {
		get { return transform.position; }
		set { transform.position = value; }
	}

	public Vector3 LocalScale {
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	public Vector3 EulerAngles {
		get { return transform.eulerAngles; }
		set { transform.eulerAngles = value; }
	}
}
