/*
 * Tests DataManager's dependency gate with two small subclasses that record each Load in the
 * shared Loaded list and signal completion through RaiseLoaded. A manager begun before its
 * dependency has loaded holds back, then loads right after the dependency does. The last test adds
 * such a manager to the game's own Persistent/Data object, depending on three of its real tables,
 * and expects it to have loaded exactly once by the time boot reaches StarterLevel.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// DataManager loads a table once the tables it depends on have loaded.
public class DataManagerTests
{
    /// <summary>
    /// Static and shared by every test here, so it is cleared before each run.
    /// </summary>
    static List<string> Loaded = new List<string>();

    class First : DataManager
    {
        public void Begin() { Initialize(); }
        protected override void Load() { Loaded.Add("first"); RaiseLoaded(); }
    }

    class Second : DataManager
    {
        public void Begin() { Initialize(); }
        protected override void Load() { Loaded.Add("second"); RaiseLoaded(); }
    }

    // A fresh engine with two managers on one object, the second depending on the first.
    static void Managers(out First first, out Second second)
    {
        Engine.Reset();
        Loaded.Clear();
        var holder = new GameObject("Data");
        first = holder.AddComponent<First>();
        second = holder.AddComponent<Second>();
        // Dependencies is set once both components exist, and neither is begun here, so each test
        // chooses the order.
        second.Dependencies = new List<DataManager> { first };
    }

    [Fact]
    public void DependentLoadsOnlyAfterItsDependency()
    {
        First first;
        Second second;
        Managers(out first, out second);

        // Begun first, second must wait: nothing loads until first has.
        second.Begin();
        Assert.Empty(Loaded);
        first.Begin();
        Assert.Equal(new[] { "first", "second" }, Loaded);
    }

    [Fact]
    public void DependencyAlreadyLoadedLetsTheDependentLoadAtOnce()
    {
        First first;
        Second second;
        Managers(out first, out second);

        first.Begin();
        second.Begin();
        Assert.Equal(new[] { "first", "second" }, Loaded);
    }

    [Fact]
    public void TheCostumeMountAndSkillLevelUpTablesLetTheirDependentsLoad()
    {
        using (Play play = new Play())
        {
            Assert.True(play.Until(() => Commands.Find("Persistent/Data") != null));
            GameObject data = Commands.Find("Persistent/Data");
            Second second = data.AddComponent<Second>();
            second.Dependencies = new List<DataManager> { data.GetComponent<CostumeDataManager>(), data.GetComponent<MountDataManager>(), data.GetComponent<SkillLevelUpDataManager>() };
            Loaded.Clear();
            second.Begin();
            // By StarterLevel the three real tables have loaded, so second must appear exactly
            // once.
            Assert.True(play.Until(() => Boot.Scene == "StarterLevel"));
            Assert.Equal(new[] { "second" }, Loaded);
        }
    }
}
