/*
 * Each call replaces the TextMesh's text; only ShowGameOver and HideGameOver also show or hide
 * gameOverPanel, and HideGameOver leaves the text empty.
 */
using UnityEngine;

public class Message : MonoBehaviour {
	public TextMesh text;
	// Holds the PLAY_AGAIN and HOME buttons.
	public GameObject gameOverPanel;

	public void ShowLevel (int level) {
		text.text = "Level " + level;
	}

	public void ShowLevelClear () {
		text.text = "Level clear";
	}

	public void ShowPlayAgain () {
		text.text = "Play again";
	}

	public void ShowNoMoreMoves () {
		text.text = "No more moves";
	}

	public void ShowGameOver () {
		text.text = "Game over";
		gameOverPanel.SetActive(true);
	}

	public void HideGameOver () {
		text.text = "";
		gameOverPanel.SetActive(false);
	}
}
