// The "Room" scene: under a UIRoot, the object "Room" carrying Room with the
// children it finds by name: the two avatar roots with their ready marks, PanelRoom (ready button,
// waiting and countdown labels, names, the two skill slots) and the skill list with its row
// template. Room wires every click itself.
using UnityEngine;

public static class RoomScene
{
    public static void Build()
    {
        GameObject root = global::Build.UIRoot();
        GameObject room = global::Build.Child(root, "Room", typeof(Room));
        foreach (string side in new[] { "LocalPlayer", "RemotePlayer" })
        {
            global::Build.Child(global::Build.Child(room, side), "Ready").SetActive(false);
        }

        GameObject panel = global::Build.Child(room, "PanelRoom");
        global::Build.Button(panel, "Ready");
        global::Build.Label(panel, "Waitting");
        Rest<TweenPosition>(global::Build.Label(panel, "TimeLeft").gameObject);
        global::Build.Label(panel, "LocalName");
        global::Build.Label(panel, "RemoteName");
        GameObject selects = Rest<TweenPosition>(global::Build.Child(panel, "ItemSelects"));
        foreach (string slot in new[] { "CombatItem", "Arrow" })
        {
            global::Build.Add<UISprite>(global::Build.Child(selects, slot, typeof(UISprite), typeof(UIButtonRumble)), "Icon");
        }

        GameObject list = global::Build.Child(room, "ItemListPanel", typeof(UIPanel));
        GameObject grid = Rest<TweenPosition>(global::Build.Child(list, "ItemList", typeof(UIGrid)));
        GameObject item = global::Build.Child(grid, "Item", typeof(UISprite), typeof(UIEventTrigger));
        global::Build.Label(item, "Name");
        global::Build.Label(item, "Count");
        global::Build.Add<UISprite>(item, "Icon");
    }

    // A tween placed in the editor, at rest until played.
    static GameObject Rest<T>(GameObject go) where T : UITweener
    {
        go.AddComponent<T>().enabled = false;
        return go;
    }
}
