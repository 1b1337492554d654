// The Resources prefabs the lobby's path instantiates: the loading spinner the
// board shows while its cards load; and the friend panel's row.
using UnityEngine;

public static class LobbyPrefabs
{
    // Not a Resources path of the game: the friend panel's row template, which the panel's
    // inspector names as a prefab asset (an active template its copies inherit).
    public const string FriendRequestItemPath = "Leaderboard/FriendRequestItem";

    [Prefab("Objects/UI/LoadingIndicator")]
    static GameObject LoadingIndicator()
    {
        return Build.Child(null, "LoadingIndicator", typeof(LoadingIndicator));
    }

    [Prefab(FriendRequestItemPath)]
    static GameObject FriendRequestItem()
    {
        FriendRequestItem request = Build.Add<FriendRequestItem>(null, "Request");
        request.gameObject.AddComponent<UIButtonRumble>().onClick.Add(new EventDelegate(request, "OnClicked"));
        request.Level = Build.Label(request.gameObject, "Level");
        request.Name = Build.Label(request.gameObject, "Name");
        request.Avatar = Build.Add<UISprite>(request.gameObject, "Avatar");
        request.ButtonApprove = Build.Button(request.gameObject, "ButtonApprove", request, "OnButtonApprove").gameObject;
        request.ButtonReject = Build.Button(request.gameObject, "ButtonReject", request, "OnButtonReject").gameObject;
        request.ButtonRetrieve = Build.Button(request.gameObject, "ButtonRetrieve", request, "OnButtonRetrieve").gameObject;
        return request.gameObject;
    }
}
