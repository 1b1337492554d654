// The Resources prefabs the PvP match, the hunt's scores and the result path instantiate:
// the drop (its collider on a child in layer "Drop"), the score rating and
// score text, the flying score and coin pickups, the level-up fireworks, the screen overlays of an
// injury (a tween on the root, played once), the effects on an enemy and the screen overlays of the
// arrows and items (a sprite animation on the root, played once); and the match scenes' art
// (bundle assets Scene<SceneData res>), whose root carries SceneVisual.
using UnityEngine;

public static class MatchPrefabs
{
    [Prefab("Objects/Game/Environment/Drop")]
    static GameObject Drop()
    {
        GameObject root = Build.Child(null, "Drop", typeof(UISprite));
        BoxCollider box = Build.Add<BoxCollider>(root, "Collider");
        box.size = new Vector3(80f, 80f, 1f);
        box.gameObject.layer = LayerMask.NameToLayer("Drop");
        return root;
    }

    [Prefab("Objects/Game/Environment/ScoreRating")]
    static GameObject ScoreRating()
    {
        return Build.Child(null, "ScoreRating", typeof(UILabel), typeof(ScoreRating));
    }

    [Prefab("Objects/Game/Environment/ScoreText")]
    static GameObject ScoreText()
    {
        ScoreText text = Build.Add<ScoreText>(null, "ScoreText");
        text.Label = Build.Label(text.gameObject, "Label");
        return text.gameObject;
    }

    [Prefab("Objects/Game/Environment/DropFlyScore")]
    static GameObject DropFlyScore()
    {
        return Build.Child(null, "DropFlyScore", typeof(UISprite), typeof(DropFly));
    }

    [Prefab("Objects/Game/Environment/DropFlyCoin")]
    static GameObject DropFlyCoin()
    {
        return Build.Child(null, "DropFlyCoin", typeof(UISprite), typeof(DropFly));
    }

    // LevelUpEffect with its firework template (the animation on its first child) and the banner.
    [Prefab("Objects/Effect/LevelUp/LevelUpEffect")]
    static GameObject LevelUpEffect()
    {
        LevelUpEffect effect = Build.Add<LevelUpEffect>(null, "LevelUpEffect");
        effect.FireworkTemplate = Build.Child(effect.gameObject, "Firework");
        Build.Child(effect.FireworkTemplate, "Burst", typeof(UISprite), typeof(UISpriteAnimation)).GetComponent<UISpriteAnimation>().loop = false;
        effect.Banner = Build.Add<UIWidget>(effect.gameObject, "Banner").gameObject;
        effect.Banner.SetActive(false);
        return effect.gameObject;
    }

    [Prefab("Objects/Game/Screen/Injury")]
    static GameObject Injury() { return Build.Child(null, "Injury", typeof(UISprite), typeof(TweenAlpha)); }

    [Prefab("Objects/Game/Screen/HeadInjury")]
    static GameObject HeadInjury() { return Build.Child(null, "HeadInjury", typeof(UISprite), typeof(TweenAlpha)); }

    [Prefab("Objects/Game/Effect/Stun")]
    [Prefab("Objects/Game/Effect/HeadShot")]
    [Prefab("Objects/Game/Effect/MountStun")]
    [Prefab("Objects/Game/Effect/Injury")]
    [Prefab("Objects/Game/Effect/Hit")]
    [Prefab("Objects/Game/Effect/ItemMirror")]
    [Prefab("Objects/Game/Effect/HitIce")]
    [Prefab("Objects/Game/Effect/DebuffIce")]
    [Prefab("Objects/Game/Effect/HitFire")]
    [Prefab("Objects/Game/Effect/DebuffFire")]
    [Prefab("Objects/Game/Effect/HitPoison")]
    [Prefab("Objects/Game/Effect/DebuffPoison")]
    [Prefab("Objects/Game/Effect/ItemHealth")]
    [Prefab("Objects/Game/Effect/ItemShip")]
    [Prefab("Objects/Game/Effect/ItemShower")]
    [Prefab("Objects/Game/Screen/ScreenIce")]
    [Prefab("Objects/Game/Screen/ScreenPoison")]
    [Prefab("Objects/Game/Screen/ScreenFire")]
    [Prefab("Objects/Game/Screen/ScreenShower")]
    static GameObject SpriteAnimation()
    {
        GameObject root = Build.Child(null, "SpriteAnimation", typeof(UISprite), typeof(UISpriteAnimation));
        root.GetComponent<UISpriteAnimation>().loop = false;
        return root;
    }

    [Prefab("SceneForest")]
    static GameObject Forest() { return Build.Child(null, "SceneForest", typeof(SceneVisual)); }

    [Prefab("SceneMeadow")]
    static GameObject Meadow() { return Build.Child(null, "SceneMeadow", typeof(SceneVisual)); }

    [Prefab("SceneIceland")]
    static GameObject Iceland() { return Build.Child(null, "SceneIceland", typeof(SceneVisual)); }

    [Prefab("ScenePalace")]
    static GameObject Palace() { return Build.Child(null, "ScenePalace", typeof(SceneVisual)); }
}
