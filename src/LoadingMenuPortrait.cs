/*
 * Builds a loading menu that pairs an opponent image board with a spinning text board. The
 * parameterless Show looks up a translation key for the current level and loads that level's intro
 * parchment texture from Resources. It then hands both to the image-and-text Show, which fills the
 * boards before the base menu shows.
 */
using UnityEngine;

public class LoadingMenuPortrait : LoadingMenu
{

    StaticMenuImageBoard opponentImageBoard;

    private void Awake()
    {
        MenuAwake();
        gameObject.name = "LoadingMenuPortrait";
        // Created with no image; Show supplies one each time.
        opponentImageBoard = AddStaticImageMenuBoard(null);
        spinningMenuBoard = AddSpinningMenuBoard("Loading", IconType.None);
    }

    public void Show(Texture2D image, string text, float delay = 0, System.Action onComplete = null)
    {
        spinningMenuBoard.SetText(text, TextAlignment.Left);
        opponentImageBoard.SetImage(image);
        base.Show(delay, onComplete);
    }

    public override void Show(float delay = 0, System.Action onComplete = null)
    {
        string text = null;
        switch (LevelsManager.instance.level)
        {
            case LevelsManager.Level.Wilbur: text = "WilburTheNovice"; break;
            case LevelsManager.Level.Bjorn: text = "BjornTheMighty"; break;
            case LevelsManager.Level.Fitzroy: text = "FitzroyTheSwift"; break;
            case LevelsManager.Level.Albert: text = "AlbertTheAccurate"; break;
            case LevelsManager.Level.Leonard: text = "LeonardTheAble"; break;
        }

        string intro_name = "Opponents/" + LevelsManager.instance.level.ToString() + "/Intro_Parchment";
        Texture2D intro = Resources.Load(intro_name) as Texture2D;
        // A missing texture is only logged; the menu is still shown with a null image.
        if (intro == null)
        {
            Debug.LogError("Couldn't find intro image for " + LevelsManager.instance.level.ToString() + " at " + intro_name);
        }
        Show(intro, TranslationManager.Instance.GetText(text), delay, onComplete);
    }

}
