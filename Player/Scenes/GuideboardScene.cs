// The "Guideboard" scene, loaded on top of the tutorial: the object "Guideboard"
// (GuideAdded) with the hint board (a click on it goes on), the pointing hand and the move prompt,
// under a throw-away parent; GuideAdded moves it under the Game scene's UIRoot.
using UnityEngine;

public static class GuideboardScene
{
    public static void Build()
    {
        GameObject board = global::Build.Child(global::Build.Child(null, "Disposable"), "Guideboard", typeof(GuideAdded));
        GameObject hint = global::Build.Child(board, "Board", typeof(UIEventTrigger));
        global::Build.Label(global::Build.Add<UITexture>(hint, "Background").gameObject, "Text");
        global::Build.Add<UITexture>(hint, "Portrait");
        global::Build.Add<UISprite>(board, "Hand");
        GameObject move = global::Build.Child(board, "Move");
        global::Build.Add<UISprite>(move, "Pic");
        global::Build.Label(move, "Text");
    }
}
