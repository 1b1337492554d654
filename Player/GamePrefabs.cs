// The Resources prefabs of a match that carry game components: the enemy
// container EnemyObject, the rigged human opponent Monsters/Player, the collision templates, and the
// arrows ArrowOut, ArrowInKill and FlingedArrow. Collision boxes sit in the EnemyObject's space
// (a rider on a mount at the origin); only the parts' order and spacing matter.
using UnityEngine;

public static class GamePrefabs
{
    // EnemyObject {HPIndicator, mImage, mEffect, mFloatText} + UIPanel; EnemyImage's parts; the child
    // "Effect" (EnemyEffect) where arrow sounds play.
    [Prefab("Objects/Game/Enemy/EnemyObject")]
    static GameObject EnemyObject()
    {
        GameObject root = Build.Child(null, "EnemyObject", typeof(EnemyObject), typeof(UIPanel), typeof(TweenPosition));
        root.GetComponent<TweenPosition>().enabled = false;
        EnemyObject enemy = root.GetComponent<EnemyObject>();

        HealthBar hp = Build.Add<HealthBar>(root, "HP");
        hp.mYellow = Build.Add<UISprite>(hp.gameObject, "Yellow");
        hp.mRed = Build.Add<UISprite>(hp.gameObject, "Red");
        hp.mText = Build.Label(hp.gameObject, "Name");
        hp.mBuff = Build.Add<UISprite>(hp.gameObject, "Buff");
        enemy.HPIndicator = hp;

        EnemyImage image = Build.Add<EnemyImage>(root, "Image");
        GameObject rider = Build.Child(image.gameObject, "Rider");
        GameObject head = Build.Child(rider, "Head");
        Build.Set(image, "mRider", rider.transform);
        Build.Set(image, "mBody", Build.Child(rider, "Body").transform);
        Build.Set(image, "mArm", Build.Child(rider, "Arm").transform);
        Build.Set(image, "mHead", head.transform);
        Build.Set(image, "mHeadHelmet", Build.Child(head, "Helmet").transform);
        Build.Set(image, "mHeadFace", Build.Child(head, "Face").transform);
        Build.Set(image, "mWeapon", Build.Child(rider, "Weapon").transform);
        Build.Set(image, "mArrowGlow", Build.Add<UISprite>(image.gameObject, "ArrowGlow"));
        Build.Set(image, "mNormal", Build.Child(image.gameObject, "Normal").transform);
        rider.SetActive(false);
        Build.Set(enemy, "mImage", image);

        EnemyEffect effect = Build.Add<EnemyEffect>(root, "Effect");
        Build.Set(effect, "mComboInjury", Build.Add<UISprite>(effect.gameObject, "ComboInjury"));
        Build.Set(effect, "mComboPoint", Build.Add<UISprite>(effect.gameObject, "ComboPoint"));
        Build.Set(enemy, "mEffect", effect);
        Build.Set(enemy, "mFloatText", FloatText(root));
        return root;
    }

    // FloatText with its inactive label template "Atom" and the template's "Combo" counts.
    public static FloatText FloatText(GameObject parent)
    {
        FloatText text = Build.Add<FloatText>(parent, "FloatText");
        text.mFloatTextAtom = Build.Label(text.gameObject, "Atom");
        GameObject combo = Build.Child(text.mFloatTextAtom.gameObject, "Combo");
        Build.Label(combo, "ComboCount");
        Build.Label(combo, "ComboText");
        combo.SetActive(false);
        text.mFloatTextAtom.gameObject.SetActive(false);
        return text;
    }

    // A human opponent's rig: a direct child of the EnemyObject.
    [Prefab("Objects/Game/Monsters/Player")]
    static GameObject Player()
    {
        GameObject root = Build.Child(null, "Player", typeof(PlayerBase), typeof(EnemyShift), typeof(PlayerDamageShow));
        root.GetComponent<PlayerBase>().CollisionTemplates = new System.Collections.Generic.List<GameObject>();
        return root;
    }

    // Character body (2) and head (3) over the mount's body (0) and head (1).
    [Prefab("Objects/Game/Collision/CollisionHuman")]
    static GameObject CollisionHuman()
    {
        GameObject root = Build.Child(null, "CollisionHuman");
        Box(root, "HumanCollisionLayer2", new Vector3(0f, 50f, 0f), new Vector3(200f, 250f, 1f));
        Box(root, "HumanCollisionLayer3", new Vector3(0f, 240f, 0f), new Vector3(100f, 120f, 1f));
        return root;
    }

    [Prefab("Objects/Game/Collision/CollisionHorse")]
    static GameObject CollisionHorse()
    {
        return Mount("CollisionHorse", "Horse");
    }

    [Prefab("Objects/Game/Collision/CollisionBeast")]
    static GameObject CollisionBeast()
    {
        return Mount("CollisionBeast", "Beast");
    }

    static GameObject Mount(string name, string part)
    {
        GameObject root = Build.Child(null, name);
        Box(root, part + "CollisionLayer0", new Vector3(0f, -200f, 0f), new Vector3(500f, 150f, 1f));
        Box(root, part + "CollisionLayer1", new Vector3(300f, -60f, 0f), new Vector3(120f, 120f, 1f));
        return root;
    }

    internal static void Box(GameObject parent, string name, Vector3 position, Vector3 size)
    {
        BoxCollider box = Build.Add<BoxCollider>(parent, name);
        box.size = size;
        box.transform.localPosition = position;
        box.gameObject.layer = LayerMask.NameToLayer("Enemy");
    }

    // The local arrow: its flight is a sprite animation played once; the child "Effect" is tinted by
    // the skill arrow.
    [Prefab("Objects/Game/Arrow/ArrowOut")]
    static GameObject ArrowOut()
    {
        GameObject root = Build.Child(null, "ArrowOut", typeof(UISprite), typeof(UISpriteAnimation));
        root.GetComponent<UISpriteAnimation>().loop = false;
        Build.Add<UISprite>(root, "Effect");
        return root;
    }

    [Prefab("Objects/Game/Arrow/ArrowInKill")]
    static GameObject ArrowInKill()
    {
        GameObject root = Build.Child(null, "ArrowInKill", typeof(UISprite), typeof(UISpriteAnimation));
        root.GetComponent<UISpriteAnimation>().loop = false;
        return root;
    }

    // An enemy's arrow flying at the player.
    [Prefab("Objects/Game/Environment/FlingedArrow")]
    static GameObject FlingedArrow()
    {
        return Build.Child(null, "FlingedArrow", typeof(UISprite), typeof(FlingedArrow), typeof(Projectile));
    }
}
