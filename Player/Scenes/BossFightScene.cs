// The "BossFight" scene: the boss list (BossList with the BossOverview card template) and the squad
// view (Squad, inactive at start, with the SquadMember row template), with the controls' event
// wiring.
using UnityEngine;

public static class BossFightScene
{
    public static void Build()
    {
        GameObject root = global::Build.UIRoot();
        BossFight boss = global::Build.Add<BossFight>(root, "BossFight");
        // The resource bar comes from HuntFightScene.Panel, so the boss and hunt screens share one
        // layout.
        boss.ResourcePanel = HuntFightScene.Panel(boss.gameObject);
        global::Build.Button(boss.gameObject, "ButtonLobby", boss, "OnButtonLobby");

        boss.BossList = global::Build.Add<BossList>(boss.gameObject, "BossList");
        GameObject list = boss.BossList.gameObject;
        // Three fields here (the overview template and the two arrows) are set through Build.Set
        // by field name, while the others are assigned directly. The load path is the same as the
        // Prefab attribute on Overview below.
        global::Build.Set(boss.BossList, "OverviewTemplate", Resources.Load("Scenes/BossFight/BossOverview"));
        boss.BossList.ViewRoot = global::Build.Child(list, "ViewRoot").transform;
        global::Build.Set(boss.BossList, "ArrowLeft", global::Build.Add<UISprite>(list, "ArrowLeft"));
        global::Build.Set(boss.BossList, "ArrowRight", global::Build.Add<UISprite>(list, "ArrowRight"));
        boss.BossList.DraggableCamera = global::Build.Add<UIDraggableCamera>(list, "DraggableCamera");

        boss.Squad = global::Build.Add<Squad>(boss.gameObject, "Squad");
        GameObject squad = boss.Squad.gameObject;
        // Because of the "as" cast, the template is null if the loaded asset is not a GameObject.
        boss.Squad.SquadMemberTemplate = Resources.Load("Scenes/BossFight/SquadMember") as GameObject;
        boss.Squad.mBossName = global::Build.Label(squad, "BossName");
        boss.Squad.AvatarRoot = global::Build.Child(squad, "AvatarRoot").transform;
        boss.Squad.MemberRoot = global::Build.Child(squad, "MemberRoot").transform;
        // Both squad buttons call handlers on Squad, not on BossFight: close calls OnButtonClose,
        // and start calls OnButtonAssignGame.
        global::Build.Button(squad, "ButtonClose", boss.Squad, "OnButtonClose");
        global::Build.Button(squad, "ButtonStart", boss.Squad, "OnButtonAssignGame");
        // Squad is deactivated only after its children and fields are in place, so it starts
        // hidden but fully wired.
        squad.SetActive(false);
    }

    // A boss card: name, lock, avatar, tickets owned, squad size, stamina price, challenge and join
    // buttons, three reward shortcuts into the store.
    [Prefab("Scenes/BossFight/BossOverview")]
    static GameObject Overview()
    {
        BossOverview card = global::Build.Add<BossOverview>(null, "BossOverview");
        GameObject go = card.gameObject;
        card.Name = global::Build.Label(go, "Name");
        card.Lock = global::Build.Add<UISprite>(go, "Lock");
        card.AvatarPanel = global::Build.Add<UIPanel>(go, "AvatarPanel");
        card.AvatarRoot = global::Build.Child(card.AvatarPanel.gameObject, "AvatarRoot").transform;
        card.BossIcon = global::Build.Add<UISprite>(go, "BossIcon");
        card.OwnAmount = global::Build.Label(go, "OwnAmount");
        card.Persons = global::Build.Child(go, "Persons").transform;
        // Builds Person1 to Person3, numbered from 1.
        for (int i = 1; i <= 3; i++)
        {
            global::Build.Add<UISprite>(card.Persons.gameObject, "Person" + i);
        }
        card.ChallengePrice = global::Build.Label(go, "ChallengePrice");
        card.ButtonChallenge = global::Build.Button(go, "ButtonChallenge", card, "OnButtonChallenge");
        // Only the challenge and join buttons get a UISprite of their own.
        card.ButtonChallenge.gameObject.AddComponent<UISprite>();
        card.ButtonJoin = global::Build.Button(go, "ButtonJoin", card, "OnButtonJoin");
        card.ButtonJoin.gameObject.AddComponent<UISprite>();
        // The count follows the Sales array that BossOverview creates. Objects are named from
        // Sale1 while indexes start at 0. Each slot is replaced by a new BossRewardSale, and every
        // jump button calls the same OnButtonJump.
        for (int i = 0; i < card.Sales.Length; i++)
        {
            GameObject sale = global::Build.Child(go, "Sale" + (i + 1));
            card.Sales[i] = new BossRewardSale();
            card.Sales[i].Icon = global::Build.Add<UISprite>(sale, "Icon");
            card.Sales[i].ButtonJump = global::Build.Button(sale, "ButtonJump", card, "OnButtonJump");
        }
        return go;
    }

    // A squad member row: place, name, level, arrow and combat item icons.
    [Prefab("Scenes/BossFight/SquadMember")]
    static GameObject Member()
    {
        // The row carries only labels and sprites, with no buttons or handlers.
        SquadMember row = global::Build.Add<SquadMember>(null, "SquadMember");
        row.Index = global::Build.Label(row.gameObject, "Index");
        row.Name = global::Build.Label(row.gameObject, "Name");
        row.Level = global::Build.Label(row.gameObject, "Level");
        row.Arrow = global::Build.Add<UISprite>(row.gameObject, "Arrow");
        row.CombatItem = global::Build.Add<UISprite>(row.gameObject, "CombatItem");
        return row.gameObject;
    }
}
