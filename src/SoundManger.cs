using UnityEngine;

/// <summary>
/// Plays the game's sounds; one instance lives across scenes.
/// </summary>
public class SoundManger : MonoBehaviour
{
	public static SoundManger Instance { get; private set; }

	public AudioClip soundClick, soundBGGame, soundMoving, soundEatPiece, soundChoosePiece;
	public AudioClip soundCheckMate, soundWin, soundLose, soundStartGame;
	AudioSource audioSource;

	void Awake()
	{
		if (Instance != null && Instance != this) {
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
		audioSource = gameObject.AddComponent<AudioSource>();
	}

	void play(AudioClip clip)
	{
		audioSource.PlayOneShot(clip);
	}

	public void playSoundClick() { play(soundClick); }
	public void playSoundBGGame() { play(soundBGGame); }
	public void playSoundMoving() { play(soundMoving); }
	public void playSoundEatPiece() { play(soundEatPiece); }
	public void playSoundChoosePiece() { play(soundChoosePiece); }
	public void playSoundCheckMate() { play(soundCheckMate); }
	public void playSoundWin() { play(soundWin); }
	public void playSoundLose() { play(soundLose); }
	public void playSoundStartGame() { play(soundStartGame); }
}
