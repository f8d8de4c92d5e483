/*
 * Checks that the music manager's two child sources cross-fade from one song to the next and pick
 * a song version from the music and sound settings, and that each SoundSource's AudioSource
 * follows the sound setting. The helpers find the sources by child name, and a fade counts as over
 * once one active source plays the expected clip at full volume.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The music manager's two sources cross-fade between songs by level, menu and credits and
// follow the music and sound settings; every sound source follows the sound setting.
public class MusicTests
{
	static AudioSource[] Sources() =>
		new[] { "Source 1", "Source 2" }.Select(n => MusicManager.instance.transform.Find(n).GetComponent<AudioSource>()).ToArray();

	// The one source left on once a fade is over, playing the given clip.
	static void Plays(string clip) => Until(() =>
	{
		AudioSource[] on = Sources().Where(s => s.gameObject.activeSelf).ToArray();
		return on.Length == 1 && on[0].clip != null && on[0].clip.name == clip && on[0].isPlaying && on[0].volume == 1;
	});

	static void Settings(bool music, bool sound)
	{
		ConfigurationManager.Instance.music = music;
		ConfigurationManager.Instance.sound = sound;
		// The flags alone change nothing here; listeners react once the event is sent.
		ConfigurationManager.Instance.SendOnConfigurationChangedEvent();
	}

	[Fact]
	public void NewGameCrossFadesFromTheMenuSongToTheLevelSong()
	{
		Launch();
		Plays("MainMenuBirds");
		AudioSource menu = Sources().Single(s => s.gameObject.activeSelf);
		Tap(T("NewGame"));

		Until(() => Sources().Any(s => s.clip != null && s.clip.name == "WilburBirds" && s.isPlaying));
		AudioSource level = Sources().Single(s => s != menu);
		Host.Wait(1);
		// About one second into the fade the incoming song sits near half volume, and the two
		// volumes always add up to 1.
		Assert.InRange(level.volume, 0.3f, 0.7f);
		Assert.Equal(1, level.volume + menu.volume, 3);
		// The outgoing song keeps playing while it fades out.
		Assert.True(menu.isPlaying);
		Plays("WilburBirds");
	}

	[Fact]
	public void MusicFollowsTheMusicAndSoundSettings()
	{
		Launch(cm => cm.sound = false);
		// With sound off the menu plays its version without birds; with music off and sound on
		// only the bird sounds remain.
		Plays("MainMenuNoBirds");
		Settings(music: false, sound: true);
		Plays("BirdSoundsOnly");
		Settings(music: false, sound: false);
		Until(() => Sources().All(s => !s.gameObject.activeSelf));
		// With both settings off the level's song doesn't start, but it is the one that plays once
		// both are turned back on.
		MusicManager.instance.FadeTo(LevelsManager.Level.Bjorn);   // silent, but remembered
		Host.Wait(3);
		Assert.All(Sources(), s => Assert.False(s.gameObject.activeSelf));
		Settings(music: true, sound: true);
		Plays("BjornBirds");
	}

	[Fact]
	public void EverySoundSourceFollowsTheSoundSettingButTheMusicSourcesStayOn()
	{
		Launch(cm => cm.sound = false);
		Tap(T("NewGame"));
		Until(() => Singletons.gameManager.playerArcherPosition != null);
		SoundSource[] all = Object.FindObjectsOfType<SoundSource>();
		Assert.Contains(all, s => s.name == "DrawSound");
		Assert.Contains(all, s => s.name == "Thumpsound");   // made by a target as the level wakes
		// With sound off, only sources marked isMusic keep their AudioSource enabled.
		Assert.All(all, s => Assert.Equal(s.isMusic, s.GetComponent<AudioSource>().enabled));

		Settings(music: true, sound: true);
		Assert.All(all, s => Assert.True(s.GetComponent<AudioSource>().enabled));
		SoundSource wind = GameObject.Find("GameManager/WindSound").GetComponent<SoundSource>();
		wind.Play();
		Assert.True(wind.isPlaying);
		Settings(music: true, sound: false);
		Assert.All(all, s => Assert.Equal(s.isMusic, s.GetComponent<AudioSource>().enabled));
		// Turning sound off also stops a source that was already playing, not only the ones that
		// start later.
		Assert.False(wind.isPlaying);
	}
}
