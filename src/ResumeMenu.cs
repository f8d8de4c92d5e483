/*
 * Lists the opponents the player can resume against, followed by a Back board. The first opponent
 * is always listed and the others only once unlocked.
 */
using UnityEngine;

public class ResumeMenu : Menu {
    
    private void Awake() {
        MenuAwake();
        gameObject.name = "ResumeMenu";


        AddStaticMenuBoard(IconType.None, "Resume", Size.Small);
        AddCommandMenuBoard(IconType.None, Command.WilburTheNovice);
        // Each later opponent counts as unlocked once its first stage is unlocked.
        if (ConfigurationManager.Instance.GetIsUnlocked(LevelsManager.Level.Bjorn, LevelsManager.Stage.One))
            AddCommandMenuBoard(IconType.None, Command.BjornTheMighty);
        // The last three need both Fitzroy's unlock and the final three purchase. Without the
        // purchase, a single BuyFinalThree board takes their place, and Albert and Leonard are not
        // checked.
        if (ConfigurationManager.Instance.GetIsUnlocked(LevelsManager.Level.Fitzroy, LevelsManager.Stage.One)) {
            if (StoreManager.Instance.HasPurchasedFinalThree()) {
                AddCommandMenuBoard(IconType.None, Command.FitzroyTheSwift);
                if (ConfigurationManager.Instance.GetIsUnlocked(LevelsManager.Level.Albert, LevelsManager.Stage.One))
                    AddCommandMenuBoard(IconType.None, Command.AlbertTheAccurate);
                if (ConfigurationManager.Instance.GetIsUnlocked(LevelsManager.Level.Leonard, LevelsManager.Stage.One))
                    AddCommandMenuBoard(IconType.None, Command.LeonardTheAble);
            }
            else {
                AddCommandMenuBoard(IconType.None, Command.BuyFinalThree);
            }
        }
        AddCommandMenuBoard(IconType.Restart, Command.Back);
    }

    private void FixedUpdate() {
        MenuFixedUpdate();
    }
    
    /**
     * Called when a child menu finishes. 
     */
    public override void OnChildMenuFinished(Command chosenCommand) {
        // A flagged child menu is destroyed, and this menu is shown again whatever command the
        // child chose.
        if (destroyChildMenuOnFinish) {
            Destroy(childMenu.gameObject);
            childMenu = null;
            destroyChildMenuOnFinish = false;
        }

        Show();
    }

    private void Update() {
        MenuUpdate();
    }
}
