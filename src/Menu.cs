using UnityEngine;

/// <summary>
/// Sits on main's object. In the main menu a touch goes in game and brings up the instructions, whose START
/// button begins play.
/// </summary>
public class Menu : MonoBehaviour {
	public enum MenuState { MAINMENU, INGAME }

	public MenuState menuState = MenuState.MAINMENU;

	void Update () {
		if(menuState == MenuState.MAINMENU && Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Began) {
			menuState = MenuState.INGAME;
			main.self.Instructions.SetActive(true);
		}
	}
}
