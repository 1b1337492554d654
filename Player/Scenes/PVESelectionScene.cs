// The "PVESelection" scene: the hunt-or-boss popup, loaded additively over a screen with a UIRoot
// (nothing in the game loads it, notes/gaps.md B6). PVESelection moves itself under that UIRoot
// and destroys its throw-away parent "Disposable"; its two icons load "HuntFight" and "BossFight".
using UnityEngine;

public static class PVESelectionScene
{
    public static void Build()
    {
        GameObject disposable = global::Build.Child(null, "Disposable");
        PVESelection popup = global::Build.Add<PVESelection>(disposable, "PVESelection");
        GameObject go = popup.gameObject;
        popup.Disposable = disposable;
        popup.ScrollRoot = global::Build.Add<UIPanel>(go, "ScrollRoot");
        popup.ScrollLeft = global::Build.Add<UISprite>(popup.ScrollRoot.gameObject, "ScrollLeft");
        popup.ScrollRight = global::Build.Add<UISprite>(popup.ScrollRoot.gameObject, "ScrollRight");
        popup.Window = global::Build.Add<UIPanel>(go, "Window");
        popup.IconHunt = global::Build.Button(popup.Window.gameObject, "IconHunt", popup, "OnHuntFightSelect").transform;
        popup.IconBoss = global::Build.Button(popup.Window.gameObject, "IconBoss", popup, "OnBossFightSelect").transform;
        global::Build.Button(go, "ButtonClose", popup, "OnButtonClose");
    }
}
