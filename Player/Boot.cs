// The engine's part for the first scene: registers every scene and prefab builder, then loads the boot scene.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Boot
{
    static string sLoginIP = string.Empty;
    static int sLoginPort;
    static int sVersion = 1;

    // The name of the scene built last.
    public static string Scene { get; private set; }

    // Settings key=value: login=HOST:PORT (the login server), data=DIR (persistentDataPath), version=N (ExecutableVersion).
    public static void Start(string[] settings)
    {
        // Every field is reset, so a repeated Start begins from the defaults and not from the
        // previous call's values.
        sLoginIP = string.Empty;
        sLoginPort = 0;
        sVersion = 1;
        Scene = null;
        foreach (string setting in settings)
        {
            // The split happens only at the first '=', so a value may contain '=': "data=a=b"
            // gives key "data" and value "a=b". An entry with no '=' is skipped.
            string[] pair = setting.Split('=', 2);
            if (pair.Length < 2)
            {
                continue;
            }
            if (pair[0] == "login")
            {
                // The split happens at the last colon, so the host part may contain colons:
                // "login=::1:9000" gives IP "::1" and port 9000.
                int colon = pair[1].LastIndexOf(':');
                sLoginIP = pair[1].Substring(0, colon);
                sLoginPort = int.Parse(pair[1].Substring(colon + 1));
            }
            else if (pair[0] == "data")
            {
                Application.SetPersistentDataPath(pair[1]);
            }
            else if (pair[0] == "version")
            {
                // int.Parse throws on a non-number, and Start then ends before any scene is
                // registered.
                sVersion = int.Parse(pair[1]);
            }
        }

        // "Lobby" is registered here and again by the scan below through LobbyScene.Build. Which
        // one is kept depends on Engine.RegisterScene.
        Register("Boot", BootScene);
        Register("LevelLoader", LevelLoaderScene);
        Register("CharacterSelect", () => { });
        Register("Lobby", () => { });
        Engine.RegisterPrefab("Objects/UI/MessageBox", MessageBoxPrefab);
        // Every static class <Name>Scene with a Build() builds the scene <Name>; every static method
        // marked [Prefab(path)] builds that Resources prefab.
        foreach (Type type in typeof(Boot).Assembly.GetTypes())
        {
            // Only a public static Build that takes no parameters counts.
            MethodInfo build = type.GetMethod("Build", BindingFlags.Public | BindingFlags.Static, Type.EmptyTypes);
            if (type.Name.EndsWith("Scene") && build != null)
            {
                // The last five characters are dropped: "LobbyScene" registers "Lobby". Build must
                // return void, or CreateDelegate to Action throws.
                Register(type.Name.Substring(0, type.Name.Length - 5), (Action)build.CreateDelegate(typeof(Action)));
            }
            // NonPublic is included so private builders such as BossFightScene.Overview are found.
            // A [Prefab] method must take no parameters and return GameObject, or CreateDelegate
            // throws.
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
            {
                foreach (Prefab prefab in method.GetCustomAttributes<Prefab>())
                {
                    // A method with several [Prefab] attributes is registered once for each path.
                    Engine.RegisterPrefab(prefab.Path, (Func<GameObject>)method.CreateDelegate(typeof(Func<GameObject>)));
                }
            }
        }
        // This runs after every registration, so the boot scene and anything it loads are already
        // known.
        Application.LoadLevel("Boot");
    }

    static void Register(string name, Action build)
    {
        // Scene is set before build runs, so code run during a build already sees the new name.
        Engine.RegisterScene(name, () => { Scene = name; build(); });
    }

    // The persistent root with its managers, and the boot screen.
    static void BootScene()
    {
        GameObject root = Build.Child(null, "Persistent", typeof(StableLogicObject), typeof(NetworkManager), typeof(Flow), typeof(Blackboard),
            typeof(ConnectionMaintenance), typeof(OnScreenLogger), typeof(GestureManager), typeof(RemoteData), typeof(AssetLoader));
        // sVersion is read when the scene is built, so it is the value from the last Start.
        Build.Set(root.GetComponent<RemoteData>(), "ExecutableVersion", sVersion);

        ServerProxyManager login = Build.Add<ServerProxyManager>(root, "Login");
        login.ServerType = NetDefines.ServerType.Login;
        login.IP = sLoginIP;
        login.Port = sLoginPort;
        ServerProxyManager forward = Build.Add<ServerProxyManager>(root, "Forward");
        forward.ServerType = NetDefines.ServerType.Forward;
        forward.enabled = false;
        // The list holds login first, then forward.
        Build.Set(root.GetComponent<NetworkManager>(), "ServerProxyManagers", new List<ServerProxyManager> { login, forward });

        GameObject data = Build.Child(root, "Data", typeof(TextFileLoader), typeof(TextDataManager), typeof(CharacterDataManager), typeof(MountDataManager),
            typeof(WeaponDataManager), typeof(SceneDataManager), typeof(AttributeDataManager), typeof(AccountLevelUpDataManager),
            typeof(CharacterLevelUpDataManager), typeof(MountLevelUpDataManager), typeof(WeaponLevelUpDataManager), typeof(SkillLevelUpDataManager),
            typeof(GoodsDataManager), typeof(SkillDataManager), typeof(PetDataManager), typeof(CostumeDataManager), typeof(SaleDataManager),
            typeof(DistrictRewardDataManager), typeof(LevelsDataManager), typeof(MonsterDataManager));
        // Each DataManager gets its own empty list.
        foreach (DataManager manager in data.GetComponents<DataManager>())
        {
            manager.Dependencies = new List<DataManager>();
        }
        Build.Child(root, "LocalUser", typeof(LocalUser), typeof(District), typeof(ContactManager), typeof(GameRoom));

        GameObject ui = Build.UIRoot();
        StartLevel start = Build.Add<StartLevel>(ui, "StartLevel");
        Build.Child(start.gameObject, "Background");
        Build.Child(Build.Child(start.gameObject, "Splash"), "SplashImage");
        LevelSelector selector = Build.Add<LevelSelector>(ui, "LevelSelector");
        selector.LevelName = "StarterLevel";
        selector.TextLoader = data.GetComponent<TextFileLoader>();
        selector.WaitExplanation = Build.Label(selector.gameObject, "WaitExplanation");
        selector.WaitExplanation.gameObject.SetActive(false);
        selector.ProgressionMeter = Build.Add<UIWidget>(selector.gameObject, "ProgressionMeter");
        start.mLevelSelector = selector;
    }

    static void LevelLoaderScene()
    {
        LevelLoader loader = Build.Add<LevelLoader>(Build.UIRoot(), "LevelLoader");
        loader.Percentage = Build.Label(loader.gameObject, "Percentage");
        loader.MinInterval = 0.5f;
    }

    static GameObject MessageBoxPrefab()
    {
        MessageBox box = Build.Add<MessageBox>(null, "MessageBox");
        box.Frame = Build.Child(box.gameObject, "Frame");
        box.Title = Build.Label(box.Frame, "Title");
        box.Content = Build.Label(box.Frame, "Content");
        box.ButtonOK = Build.Button(box.Frame, "ButtonOK");
        box.ButtonOKLabel = Build.Label(box.ButtonOK.gameObject, "Label");
        box.ButtonCancel = Build.Button(box.Frame, "ButtonCancel");
        box.ButtonCancelLabel = Build.Label(box.ButtonCancel.gameObject, "Label");
        return box.gameObject;
    }
}

// Marks a static method that builds the Resources prefab at Path (one method can build several).
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class Prefab : Attribute
{
    public string Path;

    public Prefab(string path)
    {
        Path = path;
    }
}
