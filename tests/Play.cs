using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using Xunit;

// The helper of the job tests: the stand-in server in-process on free ports with the repo's data/,
// and the game started by the start's own Boot from a fresh state and a fresh persistentDataPath.
public sealed class Play : IDisposable
{
    public static readonly string Root = FindRoot();
    public GameServer.Server Server;
    public int LoginPort;
    public readonly string DataPath = Path.Combine(Path.GetTempPath(), "play_" + Guid.NewGuid().ToString("N"));
    readonly string[] mSettings;
    // The game's statics as they start (every static collection starts empty), and its singletons.
    static readonly List<KeyValuePair<FieldInfo, object>> sFresh = Statics();

    // Starts the server with these extra settings, then the game.
    public Play(params string[] settings) : this(true, settings)
    {
    }

    // serve false: the game is pointed at a free port where no server runs yet (StartServer later).
    public Play(bool serve, params string[] settings)
    {
        mSettings = settings;
        if (serve)
        {
            StartServer();
        }
        else
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            LoginPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
        }
        Boot();
    }

    public void StartServer()
    {
        List<string> args = new List<string> { "login=" + LoginPort, "data=" + Path.Combine(Root, "data") };
        args.AddRange(mSettings);
        Server = new GameServer.Server(args.ToArray());
        Server.Start();
        LoginPort = Server.LoginPort;
    }

    // Starts the game afresh (the files in DataPath stay).
    public void Boot()
    {
        Engine.Reset();
        foreach (KeyValuePair<FieldInfo, object> fresh in sFresh)
        {
            bool collection = fresh.Value is ICollection && !(fresh.Value is Array);
            fresh.Key.SetValue(null, collection ? Activator.CreateInstance(fresh.Value.GetType()) : fresh.Value);
        }
        global::Boot.Start(new[] { "login=127.0.0.1:" + LoginPort, "data=" + DataPath });
    }

    // Steps frames of 0.05 s until the condition holds or that many real seconds have passed.
    public bool Until(Func<bool> condition, float seconds = 20f)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > seconds)
            {
                return false;
            }
            Engine.Step(0.05f);
            Thread.Sleep(5);
        }
        return true;
    }

    // One frame, then the command (as typed after looking at the screen).
    public string Run(string line)
    {
        Engine.Step(0.05f);
        return Commands.Run(line);
    }

    // Logs in through the login screen.
    public void LogIn(string account, string password = "pw")
    {
        Assert.True(Until(() => global::Boot.Scene == "StarterLevel"));
        Assert.Equal("", Run("type UIRoot/Scroll/Login/InputAccount " + account));
        Assert.Equal("", Run("type UIRoot/Scroll/Login/InputPassword " + password));
        Assert.Equal("", Run("click UIRoot/Scroll/Login/ButtonLogin"));
    }

    // Logs in through the login screen and waits for the lobby with its board.
    public void Lobby(string account)
    {
        LogIn(account);
        Assert.True(Until(() => Commands.Find("UIRoot/Leaderboard/Scroll/Grid/PlayerAtom(Clone)") != null));
    }

    // The player "hero" (Hero) made through the protocol, changed on the server, then logged in
    // through the login screen to the lobby's buttons.
    public void Hero(Action<GameServer.Account> change = null)
    {
        Link.Create(this, "Hero");
        if (change != null)
        {
            Server.Change("hero", change);
        }
        LogIn("hero");
        Assert.True(Until(() => global::Boot.Scene == "Lobby" && Active("UIRoot/Lobby/Buttons")));
    }

    // The server's record of the account.
    public GameServer.Account Account(string login)
    {
        GameServer.Account account = null;
        Server.Change(login, a => account = a);
        return account;
    }

    // The lines `look` prints after one frame (with a path: at or under it, with the sprites).
    public string[] Look(string under = "")
    {
        return Run("look " + under).Split('\n');
    }

    public bool Shows(string path, string text)
    {
        return Look().Contains(path + ": " + text);
    }

    public bool Active(string path)
    {
        return Commands.Find(path) != null;
    }

    // The match's scene is up with the local player in it (LoadGame applied).
    public static bool InMatch()
    {
        return global::Boot.Scene == "Game" && Game.Instance != null && Game.Instance.GamePlayer != null && Game.Instance.GamePlayer.GetMaxLife() > 0;
    }

    // Draws the bow (the arrow slider pulled first for the special arrow), holds it until the cross
    // turns red on a target, and lets go.
    public void Shoot(bool skill = false)
    {
        const string charge = "UIRoot/Game/ChargeBar/Charge/Foreground";
        Assert.True(Until(() => Active(charge) && Game.Instance.GamePlayer.GetState() == GamePlayer.PlayerState.PS_IDLE));
        Assert.Equal("", Run(skill ? "hold UIRoot/Game/ChargeBar/ArrowBar/ArrowFrame" : "hold " + charge));
        if (skill)
        {
            Run("slide 1");
        }
        Run("slide 1");
        float end = Time.time + 1.2f;
        Assert.True(Until(() => Time.time > end && Commands.Find("UIRoot/Game/AimBar/Cross").GetComponent<UISprite>().color == Color.red));
        Assert.Equal("", Run("release"));
    }

    public static long Now()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    public void Dispose()
    {
        Engine.Reset();
        if (Server != null)
        {
            Server.Stop();
        }
        if (Directory.Exists(DataPath))
        {
            Directory.Delete(DataPath, true);
        }
    }

    static List<KeyValuePair<FieldInfo, object>> Statics()
    {
        List<KeyValuePair<FieldInfo, object>> statics = new List<KeyValuePair<FieldInfo, object>>();
        foreach (Type t in typeof(RemoteData).Assembly.GetTypes())
        {
            if (t.ContainsGenericParameters)
            {
                continue;
            }
            RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            List<FieldInfo> fields = new List<FieldInfo>(t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            if (t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(SingletonMonoBehavior<>))
            {
                fields.Add(t.BaseType.GetField("Instance"));
            }
            foreach (FieldInfo f in fields)
            {
                if (!f.IsLiteral && !f.IsInitOnly)
                {
                    statics.Add(new KeyValuePair<FieldInfo, object>(f, f.GetValue(null)));
                }
            }
        }
        return statics;
    }

    // The repo root: above the test binaries, or (when they are built elsewhere) above this source file.
    static string FindRoot([CallerFilePath] string source = "")
    {
        for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
        {
            if (File.Exists(Path.Combine(dir, "Game.slnx")))
            {
                return dir;
            }
        }
        return Path.GetDirectoryName(Path.GetDirectoryName(source));
    }
}
