using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The tutorial through the host's main scene and Tutorial scene: the how-to-shoot video, the
// deer (injured, killed), the boar, the goat, then Wilbur on the first pass or the main menu later.
public class TutorialTests
{
	static Animal Deer => Play.Target("Target_Deer_A");
	static Animal Boar => Play.Target("Target_Boar");
	static Animal Goat => Play.Target("Target_Goat");

	// OK, then until the game runs on, the bow may be taken and the boards have moved into sight.
	static void OkAndPlay()
	{
		Tap("OK");
		Until(() => !Singletons.gameManager.isPaused && !Singletons.guiManager.areControlsFrozen);
		Host.Wait(0.1f);
	}

	static void Shoot(Animal target, float draw)
	{
		var (bow, arrow) = Play.Aim(target, draw);
		Host.Touch((1, TouchPhase.Ended, arrow.x, arrow.y));
		Host.Touch((0, TouchPhase.Ended, bow.x, bow.y));
	}

	// The device tilted left or right and up for two seconds, then held level; the view's angles.
	static Vector3 Tilt(float x)
	{
		Host.Tilt(x, -0.72f, -0.3f);
		Host.Wait(2);
		Host.Tilt(0, -0.72f, -0.706375f);
		return CameraManager.Instance.MainCamera.transform.eulerAngles;
	}

	// An arrow's hit at that speed, then (after a kill's flip) the arrow camera's return to the player.
	static void Hit(Animal target, float speed)
	{
		target.OnDirectArrowHit(new RaycastHit { point = target.GetTargetPoint() }, speed, Vector3.forward, ArcherPlayer.instance, out _);
		Host.Wait(1.2f);
		ArcherPlayer.instance.OnArrowCameraReturned();
	}

	// A second launch on a save whose tutorial was shown (and Wilbur started, if asked), then the main
	// menu's Tutorial board, until the deer may be shot.
	static void TutorialFromTheMainMenu(bool startedWilbur)
	{
		Launch(cm => cm.hasStartedToPlayWilbur = startedWilbur);
		Tap(T("Tutorial"));
		Until(() => Shown(T("HowToShoot")));
		Tap("OK");
		Until(() => Shown(T("ShootTheDeer")));
		OkAndPlay();
	}

	[Fact]
	public void FirstStartPlaysTheVideoThenDeerBoarAndGoatAndLoadsWilburStageOne()
	{
		string dir = Fresh();
		Game.Start(dir);
		Until(() => Shown(T("RightHanded")));
		Host.Wait(1);
		Assert.True(Host.TapText(T("RightHanded")));
		Until(() => Shown(T("HowToShoot")));

		Material video = UnityEngine.Object.FindObjectOfType<VideoMenuBoard>().transform.Find("VideoScreen").GetComponent<Renderer>().material;
		var textures = new HashSet<string>();
		var frames = new HashSet<Vector2>();
		for (int i = 0; i < 300; i++, Host.Frame())
		{
			textures.Add(video.mainTexture.name);
			frames.Add(video.mainTextureOffset);
		}
		Assert.Equal(new[] { "Shooting1", "Shooting2", "Shooting3" }, textures.OrderBy(n => n));   // right-handed
		Assert.Equal(16, frames.Count);   // a 4 x 4 grid of frames in each

		Tap("OK");
		Until(() => Shown(T("ShootTheDeer")));
		OkAndPlay();
		Shoot(Deer, 120);
		Until(() => Shown(T("YouHitIt!")));
		Assert.InRange(Deer.currentHitPoints, 1, 89);
		OkAndPlay();
		Shoot(Deer, 150);
		Until(() => Shown(T("WellDone!")));

		OkAndPlay();
		float pitch = CameraManager.Instance.MainCamera.transform.eulerAngles.x;
		Vector3 view = Tilt(-0.5f);   // the boar's step turns left only, and not up
		Assert.Equal(-50, Mathf.DeltaAngle(0, view.y), 1);
		Assert.Equal(pitch, view.x, 1);
		Shoot(Boar, 150);
		Until(() => Shown(T("Excellent!")));

		OkAndPlay();
		view = Tilt(0.5f);   // the goat's step turns right and up
		Assert.Equal(50, Mathf.DeltaAngle(0, view.y), 1);
		Assert.True(Mathf.DeltaAngle(pitch, view.x) < -5);
		Shoot(Goat, 150);
		Until(() => Shown(T("Congrats!")));

		Assert.False(ConfigurationManager.Instance.hasStartedToPlayWilbur);
		Tap("OK");
		Until(() => Shown(T("WilburTheNovice")));
		Until(() => GameObject.Find("Target_Fox System") != null);
		Assert.Equal(LevelsManager.Level.Wilbur, LevelsManager.instance.level);
		Assert.Equal(LevelsManager.Stage.One, LevelsManager.instance.stage);
		Assert.Null(UnityEngine.Object.FindObjectOfType<TutorialProcess>());
		NoExceptions();

		Game.Start(dir);   // the save remembers: the next start shows the main menu
		Until(() => Shown(T("Tutorial")));
		Assert.True(ConfigurationManager.Instance.hasShownTutorial && ConfigurationManager.Instance.hasStartedToPlayWilbur);
	}

	[Fact]
	public void AnInjuredDeerShowsItsMenuOnTheArrowCamerasReturnOnceThenTheKilledMenuWhenItFalls()
	{
		TutorialFromTheMainMenu(startedWilbur: false);
		Deer.OnDirectArrowHit(new RaycastHit { point = Deer.GetTargetPoint() }, 30, Vector3.forward, ArcherPlayer.instance, out _);
		Host.Wait(1);
		Assert.False(Shown(T("YouHitIt!")));
		ArcherPlayer.instance.OnArrowCameraReturned();
		Until(() => Shown(T("YouHitIt!")));
		OkAndPlay();

		Hit(Deer, 30);   // injured again: no menu, the player keeps shooting
		Host.Wait(2);
		Assert.False(Shown("OK"));
		Hit(Deer, 30);
		Until(() => Shown(T("WellDone!")));
	}

	[Fact]
	public void ALaterPassFromTheTutorialBoardCountsOnlyEachStepsTargetAndEndsAtTheMainMenu()
	{
		TutorialFromTheMainMenu(startedWilbur: true);
		Hit(Boar, 10);   // the boar in the deer's step
		Host.Wait(2);
		Assert.False(Shown("OK"));
		Hit(Deer, 100);   // killed at once: no injured menu
		Until(() => Shown(T("WellDone!")));
		OkAndPlay();
		Hit(Boar, 100);
		Until(() => Shown(T("Excellent!")));
		OkAndPlay();
		Hit(Goat, 10);   // an injury does not end the goat's step
		Host.Wait(2);
		Assert.False(Shown("OK"));
		Hit(Goat, 100);
		Until(() => Shown(T("Congrats!")));
		Tap("OK");

		Until(() => Shown(T("NewGame")));
		Assert.Equal(LevelsManager.Level.Tutorial, LevelsManager.instance.level);
		Assert.Null(GameObject.Find("Target_Deer_A System"));
		NoExceptions();
	}
}
