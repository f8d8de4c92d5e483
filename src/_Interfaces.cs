/*
 * Defines contracts for flying targets, for parent menus told when a child menu finishes or quits,
 * and for target spawners.
 */
using UnityEngine;

public interface IFlyingTarget {
  void OnLoaded();
  void Release();
}

public interface IMenuParent {
  void OnChildMenuFinished(Menu.Command chosenCommand);
  void OnChildMenuQuit();
}

public interface ITargetSpawner {
  bool HasMoreTargetsToSpawn();
}
