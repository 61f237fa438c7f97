using UnityEngine;

public class SoundManger : MonoBehaviour {
	public enum Audio { CLICK, SWAP, LEVEL_CLEAR, GAMEOVER }

	// One clip a sound, in the order of Audio.
	public AudioClip[] clips;
	public bool AudioOn = true;

	public void Play (Audio sound) {
		if(AudioOn) GetComponent<AudioSource>().PlayOneShot(clips[(int)sound]);
	}
}
