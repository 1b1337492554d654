// The "Game" scene, for the PvP, hunt and boss matches and the tutorial: under a
// UIRoot, the camera (behind the world, looking along +z, so that the centre ray meets the enemies'
// collision boxes) and the match object "Game" carrying GameSwitch with Game and Guide (both
// disabled, each with its inspector fields), the world CameraWorld (GameCamera), the Background, and
// the bars, which start active (their Start hides them).
using UnityEngine;

public static class GameScene
{
    public static void Build()
    {
        GameObject root = global::Build.UIRoot();
        // Relies on Build.UIRoot having made a child named "Camera". Find returns null otherwise,
        // and the next line would throw.
        Transform eye = root.transform.Find("Camera");
        eye.localPosition = new Vector3(0f, 0f, -1000f);
        eye.GetComponent<Camera>().farClipPlane = 2000f;

        // Game and Guide share one object and are disabled right away. A disabled MonoBehaviour
        // gets neither Start nor Update until something enables it. GameSwitch stays enabled.
        GameObject go = global::Build.Child(root, "Game", typeof(GameSwitch), typeof(Game), typeof(Guide));
        Game game = go.GetComponent<Game>();
        Guide guide = go.GetComponent<Guide>();
        game.enabled = false;
        guide.enabled = false;

        // Set writes the same bar into both Game and Guide, so either one finds the same objects
        // when enabled. Each field name must exist on both types.
        Set(game, guide, "mCamera", global::Build.Add<GameCamera>(go, "CameraWorld"));
        global::Build.Add<UISprite>(go, "Background");

        GameAimBar aim = global::Build.Add<GameAimBar>(go, "AimBar");
        global::Build.Add<UISprite>(aim.gameObject, "Cross");
        UISprite halo = global::Build.Add<UISprite>(aim.gameObject, "Halo");
        // The glow under the halo gets an alpha tween that stays at rest until played.
        Tween<TweenAlpha>(global::Build.Add<UISprite>(halo.gameObject, "Glow").gameObject);
        Set(game, guide, "mAimBar", aim);

        Set(game, guide, "mChargeBar", ChargeBar(go));
        Set(game, guide, "mCombatItemBar", CombatItemBar(go));

        GameWeaponBar weapon = global::Build.Add<GameWeaponBar>(go, "WeaponBar");
        weapon.mBow = global::Build.Child(weapon.gameObject, "Bow").transform;
        weapon.mArrow = global::Build.Child(weapon.gameObject, "Arrow").transform;
        weapon.mEffect = global::Build.Child(weapon.gameObject, "Effect", typeof(UISprite), typeof(UISpriteAnimation)).GetComponent<UISprite>();
        Set(game, guide, "mWeaponBar", weapon);

        GameEffect effects = global::Build.Add<GameEffect>(go, "Effects");
        // The four result and start markers are plain children, each built inactive.
        foreach (string name in new[] { "Start", "Win", "Lose", "HuntOver" })
        {
            global::Build.Child(effects.gameObject, name).SetActive(false);
        }
        // Blood and SpeedLine each carry a disabled alpha tween and start hidden. ComboInjury
        // starts hidden with no tween.
        Tween<TweenAlpha>(global::Build.Add<UISprite>(effects.gameObject, "Blood").gameObject).SetActive(false);
        Tween<TweenAlpha>(global::Build.Add<UISprite>(effects.gameObject, "SpeedLine").gameObject).SetActive(false);
        global::Build.Add<UISprite>(effects.gameObject, "ComboInjury").gameObject.SetActive(false);
        Set(game, guide, "mEffects", effects);

        GameSign sign = global::Build.Add<GameSign>(go, "Sign");
        global::Build.Add<UISprite>(sign.gameObject, "SignsL");
        global::Build.Add<UISprite>(sign.gameObject, "SignsR");
        Set(game, guide, "mSign", sign);

        // The clock, dialogue, float text and mBuff go to Game only, through Build.Set. The other
        // bars use Set, which fills both Game and Guide.
        GameClock clock = global::Build.Child(go, "Clock", typeof(GameClock), typeof(UISprite)).GetComponent<GameClock>();
        clock.TimeString = global::Build.Label(clock.gameObject, "Time");
        global::Build.Set(game, "mClock", clock);

        GameDialogue dialogue = global::Build.Add<GameDialogue>(go, "Dialogue");
        dialogue.Background = global::Build.Add<UISprite>(dialogue.gameObject, "Background");
        dialogue.Text = global::Build.Label(dialogue.Background.gameObject, "Text");
        // Only the dialogue's background, with its text child, starts hidden. The GameDialogue
        // object itself stays active.
        dialogue.Background.gameObject.SetActive(false);
        global::Build.Set(game, "mDialogue", dialogue);
        // GamePrefabs.FloatText builds the float text under the match object and returns what goes
        // into mFloatText.
        global::Build.Set(game, "mFloatText", GamePrefabs.FloatText(go));

        HealthBar health = global::Build.Add<HealthBar>(go, "HealthBar");
        health.mYellow = global::Build.Add<UISprite>(health.gameObject, "Yellow");
        health.mRed = global::Build.Add<UISprite>(health.gameObject, "Red");
        health.mText = global::Build.Label(health.gameObject, "Name");
        health.mBuff = global::Build.Add<UISprite>(health.gameObject, "Buff");
        Set(game, guide, "mHealthBar", health);
        // Game's mBuff and the health bar's mBuff are the same sprite.
        global::Build.Set(game, "mBuff", health.mBuff);

        GameHuntBar hunt = global::Build.Add<GameHuntBar>(go, "HuntBar");
        hunt.Score = global::Build.Label(hunt.gameObject, "Score");
        hunt.Coin = global::Build.Label(hunt.gameObject, "Coin");
        hunt.EffectScore = global::Build.Add<UISprite>(hunt.gameObject, "EffectScore");
        hunt.EffectCoin = global::Build.Add<UISprite>(hunt.gameObject, "EffectCoin");
        // CoinIcon is a bare transform with no widget.
        hunt.CoinIcon = global::Build.Child(hunt.gameObject, "CoinIcon").transform;
        Set(game, guide, "mHuntBar", hunt);
    }

    // GameChargeBar: the charge slider "Charge" (its "Foreground" takes the press and the release)
    // and the skill arrow slider "ArrowBar" (its thumb "ArrowFrame" takes the press).
    static GameChargeBar ChargeBar(GameObject parent)
    {
        GameChargeBar bar = global::Build.Add<GameChargeBar>(parent, "ChargeBar");
        UIScrollBar charge = global::Build.Add<UIScrollBar>(bar.gameObject, "Charge");
        // The charge bar's fields are filled through Build.Set by name. Each string must match a
        // field on GameChargeBar.
        global::Build.Set(bar, "mChargeBar", charge);
        // UIEventTrigger on Foreground is what delivers the press and release to the charge
        // slider.
        global::Build.Set(bar, "mChargeBarFore", global::Build.Child(charge.gameObject, "Foreground", typeof(UISprite), typeof(UIEventTrigger)).GetComponent<UISprite>());
        global::Build.Set(bar, "mChargeBarHalo", global::Build.Add<UISprite>(charge.gameObject, "Halo"));
        global::Build.Set(bar, "mChargeBarHint", global::Build.Add<UISprite>(charge.gameObject, "Hint"));
        global::Build.Set(bar, "mChargeBarThumbHalo", global::Build.Add<UISprite>(charge.gameObject, "ThumbHalo"));

        UIScrollBar arrow = global::Build.Add<UIScrollBar>(bar.gameObject, "ArrowBar");
        global::Build.Set(bar, "mArrowBar", arrow);
        // ArrowFrame carries its own BoxCollider beside the UIEventTrigger, so NGUI has a collider
        // there to route the press to.
        GameObject frame = global::Build.Child(arrow.gameObject, "ArrowFrame", typeof(UISprite), typeof(UIEventTrigger), typeof(BoxCollider));
        global::Build.Set(bar, "mArrowFrame", frame.GetComponent<UISprite>());
        global::Build.Set(bar, "mArrowIcon", global::Build.Add<UISprite>(frame, "Icon"));
        global::Build.Set(bar, "mAmountText", global::Build.Label(frame, "Amount"));
        global::Build.Set(bar, "mArrowCoolDownMask", global::Build.Add<UISprite>(frame, "CoolDownMask"));
        global::Build.Set(bar, "mArrowCoolDownText", global::Build.Label(frame, "CoolDownText"));
        return bar;
    }

    // GameCombatItemBar: a button (UIButtonRumble + collider) with its icon, effect and cool-down.
    static GameCombatItemBar CombatItemBar(GameObject parent)
    {
        // The button parts sit on the bar's own object, so a click on the bar's collider reaches
        // GameCombatItemBar's object directly.
        GameObject go = global::Build.Child(parent, "CombatItemBar", typeof(GameCombatItemBar), typeof(UIButtonRumble), typeof(BoxCollider));
        GameCombatItemBar bar = go.GetComponent<GameCombatItemBar>();
        global::Build.Set(bar, "mBackground", global::Build.Add<UISprite>(go, "Background"));
        global::Build.Set(bar, "mIcon", global::Build.Add<UISprite>(go, "Icon"));
        global::Build.Set(bar, "mEffect", global::Build.Child(go, "Effect", typeof(UISprite), typeof(UISpriteAnimation)).GetComponent<UISprite>());
        global::Build.Set(bar, "mAmountText", global::Build.Label(go, "Amount"));
        global::Build.Set(bar, "mCoolDownMask", global::Build.Add<UISprite>(go, "CoolDownMask"));
        global::Build.Set(bar, "mCoolDownText", global::Build.Label(go, "CoolDownText"));
        return bar;
    }

    // The same inspector value on Game and on Guide.
    static void Set(Game game, Guide guide, string field, object value)
    {
        // The same value goes to Game first, then to Guide.
        global::Build.Set(game, field, value);
        global::Build.Set(guide, field, value);
    }

    // A tween placed in the editor, at rest until played.
    static GameObject Tween<T>(GameObject go) where T : UITweener
    {
        // A UITweener animates only while enabled. Disabling it on creation keeps it at rest until
        // played.
        go.AddComponent<T>().enabled = false;
        return go;
    }
}
