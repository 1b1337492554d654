/*
 * Drives the game through its boot with Play and checks what comes out. The data tables downloaded
 * into play.DataPath must match Play.Root/data byte for byte and fill every DataManager, and a
 * second boot must rewrite nothing. The message boxes for an out-of-date build, an unreachable
 * server, a lost download and quitting must each act on OK. Helpers read the first row of a table
 * file, copy data/ to a temp folder that a test may edit and pass to Play as "data=", and snapshot
 * write times. Tests that copy data/ or change the culture undo both in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// Issue 3, the start: boot and data update, out-of-date build, retry, skipping the wait, quitting;
// then a stale local file, a failed download, a bundle that fails to load, the locale.
public class BootTests
{
    /// <summary>
    /// The Play command that clicks OK on the cloned message box; Content is that box's text label,
    /// the target of every Shows check in this class.
    /// </summary>
    const string OK = "click MessageBox(Clone)/Frame/ButtonOK";
    const string Content = "MessageBox(Clone)/Frame/Content";

    /// <summary>
    /// Boot counts as finished once the current scene is StarterLevel, and tests wait on this after
    /// each boot.
    /// </summary>
    static bool Loaded()
    {
        return Boot.Scene == "StarterLevel";
    }

    // The first row of a data table, split into its columns.
    static string[] FirstRow(string table)
    {
        // Takes the first non-empty line and splits it on spaces and tabs, so a doubled separator
        // gives an empty column. Tests read column 0 as a ushort id and column 1 as the text or a
        // text id.
        return File.ReadLines(Path.Combine(Play.Root, "data", table + ".unity3d")).First(l => l.Length > 0).Split(' ', '\t');
    }

    // A copy of data/ for a server whose files a test changes.
    static string DataCopy()
    {
        // A fresh GUID in "N" form (32 hex digits, no dashes) keeps separate runs from sharing a
        // folder. The caller deletes the folder.
        string copy = Path.Combine(Path.GetTempPath(), "data_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(copy);
        // Only the top level of data/ is copied; subfolders are left out.
        foreach (string file in Directory.GetFiles(Path.Combine(Play.Root, "data")))
        {
            File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
        }
        return copy;
    }

    static Dictionary<string, DateTime> WriteTimes(string dir)
    {
        // Maps each .unity3d file's full path to its UTC write time. A later snapshot compares
        // equal only if no file was added, removed or rewritten.
        return Directory.GetFiles(dir, "*.unity3d").ToDictionary(f => f, File.GetLastWriteTimeUtc);
    }

    [Fact]
    public void BootDownloadsTheDataLoadsEveryTableAndASecondStartDownloadsNothing()
    {
        using (Play play = new Play())
        {
            Assert.True(play.Until(Loaded));
            foreach (DataManager manager in Commands.Find("Persistent/Data").GetComponents<DataManager>())
            {
                // Each manager keeps its rows in a private static mDataList, read here by
                // reflection on the concrete type. On an empty table, the failure message names
                // that manager's type.
                ICollection rows = (ICollection)manager.GetType().GetField("mDataList", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                Assert.True(rows.Count > 0, manager.GetType().Name);
            }
            string[] text = FirstRow("TextData");
            // Column 0 is the text id and column 1 the text, so the table's first entry must come
            // back unchanged from the manager.
            Assert.Equal(text[1], TextDataManager.GetData(ushort.Parse(text[0])));
            string[] character = FirstRow("CharacterData");
            // CharacterData's column 1 is a text id, so the character's name must equal the text
            // that id points to, which ties the two tables together.
            Assert.Equal(TextDataManager.GetData(ushort.Parse(character[1])), CharacterDataManager.GetData(ushort.Parse(character[0])).mName);
            foreach (string file in Directory.GetFiles(Path.Combine(Play.Root, "data"), "*.unity3d"))
            {
                // Every downloaded file must equal its source byte for byte.
                Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(play.DataPath, Path.GetFileName(file))));
            }

            // Snapshot taken before booting again in the same Play. Equal write times afterwards
            // show nothing was downloaded again, and the text lookup shows the tables still load
            // from the local copies.
            Dictionary<string, DateTime> written = WriteTimes(play.DataPath);
            play.Boot();
            Assert.True(play.Until(Loaded));
            Assert.Equal(written, WriteTimes(play.DataPath));
            Assert.Equal(text[1], TextDataManager.GetData(ushort.Parse(text[0])));
        }
    }

    [Fact]
    public void OutOfDateBuildShowsTheBoxWhoseOKOpensTheUrlAndQuits()
    {
        // Play is started with version=2 and a url option; the OK on the resulting box is expected
        // to log that same url.
        using (Play play = new Play("version=2", "url=http://127.0.0.1/newer"))
        {
            Assert.True(play.Until(() => play.Shows(Content, "可执行程序已过期，请下载最新版本。")));
            StringWriter output = new StringWriter();
            TextWriter before = Console.Out;
            // The OpenURL line is caught from console output, so Console.Out is swapped for the
            // click and put back in finally even if Run throws.
            Console.SetOut(output);
            try
            {
                play.Run(OK);
            }
            finally
            {
                Console.SetOut(before);
            }
            Assert.Contains("OpenURL: http://127.0.0.1/newer", output.ToString());
            // Engine.Running being false shows that the same OK also quit.
            Assert.False(Engine.Running);
        }
    }

    [Fact]
    public void UnreachableLoginServerShowsRetryAndItsOKGoesOnOnceTheServerIsThere()
    {
        // Play(false) is the only start here that is followed by StartServer, which the test calls
        // only after the retry box has shown.
        using (Play play = new Play(false))
        {
            Assert.True(play.Until(() => play.Shows(Content, "无法连接上服务器, 重试？")));
            play.StartServer();
            play.Run(OK);
            Assert.True(play.Until(Loaded));
            // Once the level has loaded, the retry box must not still be showing.
            Assert.False(play.Shows(Content, "无法连接上服务器, 重试？"));
        }
    }

    [Fact]
    public void PressingTheStartScreenLoadsStarterLevelAtOnce()
    {
        using (Play play = new Play())
        {
            // The press comes before any wait, so the scene must already be StarterLevel straight
            // after Run.
            play.Run("press UIRoot/StartLevel");
            Assert.Equal("StarterLevel", Boot.Scene);
        }
    }

    [Fact]
    public void EscapeRaisesTheQuitPromptWhoseOKQuits()
    {
        using (Play play = new Play())
        {
            play.Run("key Escape");
            Assert.True(play.Until(() => play.Shows(Content, "是否确定退出游戏?")));
            // The prompt alone does not quit; only its OK does.
            Assert.True(Engine.Running);
            play.Run(OK);
            Assert.False(Engine.Running);
        }
    }

    [Fact]
    public void ALocalFileThatDiffersIsFetchedAgain()
    {
        using (Play play = new Play())
        {
            Assert.True(play.Until(Loaded));
            string[] text = FirstRow("TextData");
            string local = Path.Combine(play.DataPath, "TextData.unity3d");
            // The local TextData is overwritten with a one-row file holding the first id, so it
            // differs from the source.
            File.WriteAllText(local, text[0] + " stale\n");
            play.Boot();
            Assert.True(play.Until(Loaded));
            // The second boot must replace the stale file with the source bytes and load the real
            // text.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Play.Root, "data", "TextData.unity3d")), File.ReadAllBytes(local));
            Assert.Equal(text[1], TextDataManager.GetData(ushort.Parse(text[0])));
        }
    }

    [Fact]
    public void AFailedDownloadOffersARetryWhoseOKFetchesTheFileAndGoesOn()
    {
        string data = DataCopy();
        try
        {
            using (Play play = new Play("data=" + data))
            {
                // The host lists SaleData, then loses it before the game fetches it.
                Assert.True(play.Until(() => RemoteData.Instance != null && RemoteData.Instance.GetProgression() > 0f));
                string sale = Path.Combine(data, "SaleData.unity3d");
                // The bytes are kept both to restore the file and to compare against the final
                // download.
                byte[] bytes = File.ReadAllBytes(sale);
                File.Delete(sale);
                Assert.True(play.Until(() => play.Shows(Content, "无法连接上服务器, 重试？")));
                // The boot must stop at the box: the level does not load while the file is
                // missing.
                Assert.False(Loaded());
                File.WriteAllBytes(sale, bytes);
                play.Run(OK);
                Assert.True(play.Until(Loaded));
                Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(play.DataPath, "SaleData.unity3d")));
            }
        }
        finally
        {
            // Deleted recursively whatever the outcome, since DataCopy leaves the temp folder to
            // its caller.
            Directory.Delete(data, true);
        }
    }

    [Fact]
    public void ABundleThatFailsToLoadLeavesTheRestOfItsBatchLoaded()
    {
        using (Play play = new Play())
        {
            Assert.True(play.Until(Loaded));
            // Only the local MountHorse bundle is removed after boot. MountTiger stays, and both
            // are reserved in the same batch.
            File.Delete(Path.Combine(play.DataPath, "MountHorse.unity3d"));
            bool prepared = false;
            AssetLoader.ReserveBundle("MountHorse");
            AssetLoader.ReserveAsset("MountHorseIdle", typeof(GameObject));
            AssetLoader.ReserveBundle("MountTiger");
            AssetLoader.ReserveAsset("MountTigerIdle", typeof(GameObject));
            // The test waits on Prepare's callback, which must still arrive even though one bundle
            // in the batch fails.
            AssetLoader.Prepare(false, o => prepared = true);
            Assert.True(play.Until(() => prepared));
            // The failed bundle yields null, while the other bundle in the batch still loads.
            Assert.Null(AssetLoader.Load("MountHorse", "MountHorseIdle"));
            Assert.NotNull(AssetLoader.Load("MountTiger", "MountTigerIdle"));
        }
    }

    [Fact]
    public void MountDecimalsReadTheSameWhereTheLocaleWritesAComma()
    {
        string data = DataCopy();
        string mount = Path.Combine(data, "MountData.unity3d");
        string[] lines = File.ReadAllLines(mount);
        string[] row = lines[0].Split(' ');
        // Column 10 of the first MountData row is set to 2.5, written with a point. The row is
        // split on single spaces and rejoined the same way, so the other columns stay unchanged.
        row[10] = "2.5";
        lines[0] = string.Join(" ", row);
        File.WriteAllLines(mount, lines);
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Under de-DE, a culture-sensitive float parse of "2.5" does not give 2.5, so the expected
        // mShiftSpeed comes back only if the loader parses independently of the culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            using (Play play = new Play("data=" + data))
            {
                Assert.True(play.Until(Loaded));
                Assert.Equal(2.5f, MountDataManager.GetData(ushort.Parse(row[0])).mShiftSpeed);
            }
        }
        finally
        {
            // The thread's culture is restored before the folder is removed, whether or not the
            // test passed.
            CultureInfo.CurrentCulture = culture;
            Directory.Delete(data, true);
        }
    }
}
