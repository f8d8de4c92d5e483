/*
 * Crossfades background audio between two sound sources, as a single instance. FadeTo switches
 * which source is active, assigns and starts the new clip, then tweens the fade property from 0 to
 * 1. The fade setter splits maxVolume between the active and inactive sources, and the inactive
 * source is switched off when the tween completes. Configuration changes replay the current song
 * so that the music and sound settings pick a different clip.
 */
using UnityEngine;
using Prime31;

public class MusicManager : MonoBehaviour
{
	public enum Song
	{
		None,
		MainMenu,
		Tutorial,
		Wilbur,
		Bjorn,
		Fitzroy,
		Albert,
		Leonard,
		BirdsOnly,
		Credits
	}
	
	const float kFadeTime = 2f;
	
	public AudioClip mainMenuBirds;
	public AudioClip mainMenuNoBirds;
	public AudioClip tutorialBirds;
	public AudioClip tutorialNoBirds;
	public AudioClip wilburBirds;
	public AudioClip wilburNoBirds;
	public AudioClip bjornBirds;
	public AudioClip bjornNoBirds;
	public AudioClip fitzroyBirds;
	public AudioClip fitzroyNoBirds;
	public AudioClip albertBirds;
	public AudioClip albertNoBirds;
	public AudioClip leonardBirds;
	public AudioClip leonardNoBirds;
	public AudioClip birdSoundsOnly;
	public AudioClip credits;
	
	/// <summary>
	/// Two sources are enough for a crossfade: one fading in, the other fading out.
	/// </summary>
	SoundSource[]   sources = new SoundSource[2];
	private float    _fade;
	/// <summary>
	/// The setter shares maxVolume between the sources; with maxVolume 0.8 and fade 0.25, the
	/// active source gets 0.2 and the inactive one 0.6. The tween drives it by the name "fade", so
	/// renaming the property breaks the crossfade.
	/// </summary>
	public float fade
	{
		set
		{
			_fade = value;
			GetActiveSource(  ).volume = fade * maxVolume;
			GetInactiveSource().volume = (1 - fade) * maxVolume;
		}
		get { return _fade; }
	}
	private int activeSourceIndex;
	private float maxVolume;
	
	private Song activeSong = Song.None;
	
	private bool playMusic = true;
	private bool oldPlayMusic = true;
	private bool playSound = true;
	private bool oldPlaySound = true;
	
	void Awake()
	{
		if (instance == null)
		{
			instance = this;
			
			sources[0] = transform.Find("Source 1").GetComponent<SoundSource>();
			sources[1] = transform.Find("Source 2").GetComponent<SoundSource>();
			
			foreach(SoundSource source in sources)
			{
				source.gameObject.SetActive(false);
				source.isMusic = true;
			}
			
			// Every later volume is scaled from the first source's volume as set in the inspector.
			maxVolume = sources[0].volume;
			
			// Subscribes for later changes and calls the handler once now so the play flags and
			// source activity match the current configuration.
			ConfigurationManager.Instance.OnConfigurationChanged += OnConfigurationChanged;
			OnConfigurationChanged();
		}
		else
		{
			Destroy(gameObject);
		}
	}
	
	/// <summary>
	/// Maps each level to its song of the same name; any other value maps to None.
	/// </summary>
	public
	void FadeTo(LevelsManager.Level opponent, float fadeTime = kFadeTime)
	{
		Song song = Song.None;
		switch(opponent)
		{
			case LevelsManager.Level.Tutorial: song = Song.Tutorial; break;
			case LevelsManager.Level.Wilbur:   song = Song.Wilbur;   break;
			case LevelsManager.Level.Bjorn:    song = Song.Bjorn;    break;
			case LevelsManager.Level.Fitzroy:  song = Song.Fitzroy;  break;
			case LevelsManager.Level.Albert:   song = Song.Albert;   break;
			case LevelsManager.Level.Leonard:  song = Song.Leonard;  break;
		}
		
		FadeTo(song, fadeTime);
	}
	
	public
	void FadeTo(Song song, float fadeTime = kFadeTime)
	{
		// Requesting the song already set does nothing; OnConfigurationChanged clears activeSong
		// to get past this check.
		if (song == activeSong)
			return;
		
		// With music and sound both off, the song is only recorded, so a later configuration
		// change can start it.
		if (!playMusic && !playSound)
		{
			activeSong = song;
			return;
		}
		
		// Toggles between 0 and 1, so the previously active source becomes the one fading out.
		activeSourceIndex = (activeSourceIndex + 1) % sources.Length;
		
		GetActiveSource().gameObject.SetActive(true);
		GetInactiveSource().gameObject.SetActive(true);

		SetSong(GetActiveSource(), song);
		GetActiveSource().Play(0f);
		fade = 0;

		// Stops any running fade tween so only one tween drives fade at a time.
		Go.killAllTweensWithTarget(this);
		Go.to(this, fadeTime, new GoTweenConfig().floatProp("fade", 1f).onComplete(t => 
		{
			OnFadeComplete();
		}));
		
		activeSong = song;
	}
	
	SoundSource GetActiveSource()
	{
		return sources[activeSourceIndex];
	}
	
	SoundSource GetInactiveSource()
	{
		return sources[(activeSourceIndex + 1) % sources.Length];
	}
	void OnConfigurationChanged ()
	{
		playMusic = ConfigurationManager.Instance.music;
		playSound = ConfigurationManager.Instance.sound;
		
		foreach(SoundSource source in sources)
		{
			source.gameObject.SetActive(playMusic || playSound);
		}
		
		// refresh music if preferences have changed
		if ((oldPlayMusic != playMusic || oldPlaySound != playSound) && GetActiveSource().gameObject.activeInHierarchy && GetActiveSource().enabled)
		{
			// Replays only when a setting actually flipped and the active source is live.
			// Resetting activeSong to None lets FadeTo restart the same song with the new clip
			// choice.
			Song oldSong = this.activeSong;
			this.activeSong = Song.None;
			FadeTo(oldSong);
		}
		
		oldPlayMusic = playMusic;
		oldPlaySound = playSound;
	}
	
	void OnFadeComplete()
	{
		GetInactiveSource().gameObject.SetActive(false);
	}
	
	/// <summary>
	/// With music off, the clip is always birdSoundsOnly. With music on, the sound setting picks
	/// the bird or no-bird variant; BirdsOnly with sound off and None both give a null clip, and
	/// Credits is the only song that does not loop.
	/// </summary>
	void SetSong(SoundSource source, Song song)
	{
		bool playMusic = ConfigurationManager.Instance.music;
		bool playSound = ConfigurationManager.Instance.sound;
		
		AudioClip clip = null;
		bool      loop = true;
		if (playMusic)
			switch(song)
			{
				case Song.MainMenu: clip = playSound ? mainMenuBirds    : mainMenuNoBirds;    break;
				case Song.Tutorial: clip = playSound ? tutorialBirds    : tutorialNoBirds;    break;
				case Song.Wilbur:   clip = playSound ? wilburBirds      : wilburNoBirds;      break;
				case Song.Bjorn:    clip = playSound ? bjornBirds       : bjornNoBirds;       break;
				case Song.Fitzroy:  clip = playSound ? fitzroyBirds     : fitzroyNoBirds;     break;
				case Song.Albert:   clip = playSound ? albertBirds      : albertNoBirds;      break;
				case Song.Leonard:  clip = playSound ? leonardBirds     : leonardNoBirds;     break;
				case Song.BirdsOnly: clip = playSound ? birdSoundsOnly : null; break;
				case Song.Credits:  clip = credits; loop = false; break;
			}
		else
		{
			clip = birdSoundsOnly;
		}

		AudioSource audioSource = source.gameObject.GetComponent<AudioSource>();
		audioSource.clip = clip;
		audioSource.loop = loop;
	}

	public static MusicManager instance;
}
