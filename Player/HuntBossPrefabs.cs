// The Resources prefabs of the hunt and the boss fight that carry game components:
// the containers EnemyBoss and EnemyPrey (EnemyObject copies), the rigs
// Objects/Game/Monsters/<MonsterData res> (PlayerBase with its collision template; prey roam, the
// others shift between lanes and cast their harassment spell), the spells' templates (projectiles
// tapped away, masks wiped away), and the boss art MonsterZiYaAttack with the palanquin parts ZiYa
// looks up, and the splash arrow's and arrow shower's particles. Templates are free-standing
// assets, as prefab references are.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class HuntBossPrefabs
{
    [Prefab("Objects/Game/Enemy/EnemyBoss")]
    static GameObject EnemyBoss() { return Container("EnemyBoss"); }

    [Prefab("Objects/Game/Enemy/EnemyPrey")]
    static GameObject EnemyPrey() { return Container("EnemyPrey"); }

    static GameObject Container(string name)
    {
        GameObject root = Object.Instantiate(Resources.Load("Objects/Game/Enemy/EnemyObject")) as GameObject;
        root.name = name;
        return root;
    }

    [Prefab("Objects/Game/Monsters/Rabbit")]
    static GameObject Rabbit() { return Rig("Rabbit", true); }

    [Prefab("Objects/Game/Monsters/Deer")]
    static GameObject Deer() { return Rig("Deer", true); }

    [Prefab("Objects/Game/Monsters/Pheasant")]
    static GameObject Pheasant() { return Rig("Pheasant", true); }

    // Taps the nut away in flight; when it lands the aim is broken.
    [Prefab("Objects/Game/Monsters/Squirrel")]
    static GameObject Squirrel()
    {
        GameObject root = Rig("Squirrel", false, typeof(Squirrel));
        root.GetComponent<Squirrel>().NutTemplate = Flinged("Nut", true, false);
        return root;
    }

    // The tail covers the screen until wiped or its time is up.
    [Prefab("Objects/Game/Monsters/Fox")]
    static GameObject Fox()
    {
        GameObject root = Rig("Fox", false, typeof(Fox));
        FoxTail tail = Build.Child(null, "FoxTail", typeof(UISprite), typeof(ScreenMask), typeof(FoxTail)).GetComponent<FoxTail>();
        tail.ScreenEffect = Build.Add<UISprite>(tail.gameObject, "ScreenEffect").gameObject;
        root.GetComponent<Fox>().TailTemplate = tail.gameObject;
        return root;
    }

    // The cub lands on the screen (blood, overlay) and stays until tapped twice.
    [Prefab("Objects/Game/Monsters/Wolf")]
    static GameObject Wolf()
    {
        GameObject root = Rig("Wolf", false, typeof(Wolf));
        GameObject cub = Flinged("WolfCub", false, true, typeof(FlingedWolfCub));
        FlingedWolfCub flinged = cub.GetComponent<FlingedWolfCub>();
        flinged.Blood = Hidden(cub, "Blood");
        flinged.ScreenEffect = Hidden(cub, "ScreenEffect");
        root.GetComponent<Wolf>().WolfCubTemplate = cub;
        return root;
    }

    // A swarm of bees, each tapped away in flight; a sting blinds the screen for a while.
    [Prefab("Objects/Game/Monsters/Bear")]
    static GameObject Bear()
    {
        GameObject root = Rig("Bear", false, typeof(Bear));
        Bear bear = root.GetComponent<Bear>();
        bear.LowerAmount = 2;
        bear.HigherAmount = 4;
        GameObject bee = Flinged("Bee", true, false, typeof(FlingedBee));
        FlingedBee flinged = bee.GetComponent<FlingedBee>();
        flinged.AlivePart = Build.Add<UISprite>(bee, "Alive").gameObject;
        flinged.DeadLeftPart = Build.Add<UISprite>(bee, "DeadLeft").gameObject;
        flinged.DeadRightPart = Build.Add<UISprite>(bee, "DeadRight").gameObject;
        flinged.BlindTemplate = Build.Child(null, "Blind", typeof(UISprite), typeof(Blind));
        bear.BeeTemplate = bee;
        return root;
    }

    [Prefab("Objects/Game/Monsters/Tiger")]
    static GameObject Tiger()
    {
        GameObject root = Rig("Tiger", false, typeof(Tiger));
        TigerPaw paw = Build.Child(null, "TigerPaw", typeof(UISprite), typeof(TigerPaw)).GetComponent<TigerPaw>();
        paw.OffsetRange = new Vector2(300f, 200f);
        paw.BloodTime = 0.3f;
        paw.TotalTIme = 1.5f;
        root.GetComponent<Tiger>().TigerPawTemplate = paw.gameObject;
        return root;
    }

    // The boar lands roaring (the injury effect repeats) until tapped twice.
    [Prefab("Objects/Game/Monsters/Lion")]
    static GameObject Lion()
    {
        GameObject root = Rig("Lion", false, typeof(Lion));
        GameObject boar = Flinged("LionBoar", false, true, typeof(FlingedLionBoar));
        boar.GetComponent<FlingedLionBoar>().SoundWave = Hidden(boar, "SoundWave");
        root.GetComponent<Lion>().LionBoarTemplate = boar;
        return root;
    }

    // The boss: tent (layer 0), body (1) and head (2); the taiji and the scroll fly at the screen,
    // the gourd is sliced in flight, the opened scroll is wiped away.
    [Prefab("Objects/Game/Monsters/ZiYa")]
    static GameObject ZiYa()
    {
        GameObject root = Rig("ZiYa", false, typeof(ZiYa), typeof(ZiYaDamageShow));
        ZiYa ziya = root.GetComponent<ZiYa>();
        ziya.TaijiTemplate = Flinged("Taiji", false, false);
        ziya.GourdTemplate = Flinged("Gourd", true, false);
        ziya.ScrollTemplate = Flinged("Scroll", false, false);
        ziya.ScrolOpenedlTemplate = Build.Child(null, "ScrollOpened", typeof(UISprite), typeof(ScreenMask));
        return root;
    }

    [Prefab("MonsterZiYaAttack")]
    static GameObject ZiYaArt()
    {
        GameObject root = Build.Child(null, "MonsterZiYaAttack");
        GameObject palanquin = Build.Child(root, "Palanquin");
        GameObject body = Build.Child(palanquin, "Body");
        foreach (string part in new[] { "Normal", "Injury", "Bloodlust" })
        {
            Build.Add<UITexture>(body, part);
        }
        GameObject tent = Build.Child(palanquin, "Tent");
        Build.Add<UITexture>(tent, "Close");
        Build.Child(tent, "Open", typeof(UITexture), typeof(UITextureAnimation));
        Build.Child(palanquin, "Cover");
        return root;
    }

    // The splash arrow's and the arrow shower's particles.
    [Prefab("Objects/Effect/SplashArrow/SplashArrow")]
    static GameObject SplashArrow() { return Particles("SplashArrow"); }

    [Prefab("Objects/Effect/ArrowShower/ArrowShower")]
    static GameObject ArrowShower() { return Particles("ArrowShower"); }

    static GameObject Particles(string name)
    {
        GameObject root = Build.Child(null, name);
        Build.Add<ParticleSystem>(root, "Particles");
        return root;
    }

    // A rig: PlayerBase with a collision template of body boxes (layers 0..n-1, one per part, the
    // head on top) and the behaviours; prey roam, the others shift between three lanes.
    static GameObject Rig(string name, bool prey, params System.Type[] behaviours)
    {
        GameObject root = Build.Child(null, name, behaviours.Prepend(typeof(PlayerBase)).ToArray());
        GameObject collision = Build.Child(null, "Collision" + name);
        int parts = name == "ZiYa" ? 3 : 2;
        for (int i = 0; i < parts; ++i)
        {
            GamePrefabs.Box(collision, name + "CollisionLayer" + i, new Vector3(0f, -250f + 500f / parts * (i + 0.5f), 0f), new Vector3(400f, 500f / parts, 1f));
        }
        root.GetComponent<PlayerBase>().CollisionTemplates = new List<GameObject> { collision };
        if (prey)
        {
            MonsterRoaming roaming = root.AddComponent<MonsterRoaming>();
            roaming.RoamDuration = new Vector2(1f, 2f);
            roaming.RoamInterval = new Vector2(0.5f, 1f);
        }
        else
        {
            EnemyShift shift = root.AddComponent<EnemyShift>();
            shift.SpaceNumber = 3;
            shift.SpaceDistance = 300;
            shift.ShiftSpeed = 600f;
            shift.ShiftStopTime = 1.5f;
            shift.DodgeCoolDown = 2f;
        }
        return root;
    }

    // A thrown thing flying at the screen: tapped away in flight, or staying until tapped twice.
    static GameObject Flinged(string name, bool flyCanHit, bool stay, params System.Type[] behaviours)
    {
        GameObject root = Build.Child(null, name, behaviours.Prepend(typeof(Projectile)).Prepend(typeof(UISprite)).ToArray());
        Projectile projectile = root.GetComponent<Projectile>();
        projectile.FlyCanHit = flyCanHit;
        projectile.Stay = projectile.StayCanHit = stay;
        return root;
    }

    static GameObject Hidden(GameObject parent, string name)
    {
        GameObject go = Build.Add<UISprite>(parent, name).gameObject;
        go.SetActive(false);
        return go;
    }
}
