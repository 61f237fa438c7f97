/*
 * Holds the leaderboard best first and mirrors it into the Leaderboard PlayerPrefs string. Load
 * rebuilds the list from that string, splitting each entry at its last comma. SubmitScore inserts
 * before the first lower score, so ties stay in the order they were submitted: with 200 and 120
 * held, 150 goes between them. It then saves at once.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The leaderboard, best first, kept in PlayerPrefs as "name,score" entries joined by ';'.
/// </summary>
public class Scores {
	public List<KeyValuePair<string, int>> entries = new List<KeyValuePair<string, int>>();

	public void Load () {
		entries.Clear();
		foreach(string entry in PlayerPrefs.GetString("Leaderboard", "").Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries)) {
			int comma = entry.LastIndexOf(',');
			entries.Add(new KeyValuePair<string, int>(entry.Substring(0, comma), int.Parse(entry.Substring(comma + 1))));
		}
	}

	public void SubmitScore (string name, int score) {
		int at = entries.FindIndex(e => e.Value < score);
		entries.Insert(at < 0 ? entries.Count : at, new KeyValuePair<string, int>(name, score));
		PlayerPrefs.SetString("Leaderboard", string.Join(";", entries.ConvertAll(e => e.Key + "," + e.Value)));
		PlayerPrefs.Save();
	}
}
