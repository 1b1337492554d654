using System.Collections.Generic;
using UnityEngine;
using Xunit;

// DataManager loads a table once the tables it depends on have loaded.
public class DataManagerTests
{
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

    [Fact]
    public void DependentLoadsOnlyAfterItsDependency()
    {
        Engine.Reset();
        Loaded.Clear();
        var holder = new GameObject("Data");
        var first = holder.AddComponent<First>();
        var second = holder.AddComponent<Second>();
        second.Dependencies = new List<DataManager> { first };

        second.Begin();
        Assert.Empty(Loaded);
        first.Begin();
        Assert.Equal(new[] { "first", "second" }, Loaded);
    }

    [Fact]
    public void DependencyAlreadyLoadedLetsTheDependentLoadAtOnce()
    {
        Engine.Reset();
        Loaded.Clear();
        var holder = new GameObject("Data");
        var first = holder.AddComponent<First>();
        var second = holder.AddComponent<Second>();
        second.Dependencies = new List<DataManager> { first };

        first.Begin();
        second.Begin();
        Assert.Equal(new[] { "first", "second" }, Loaded);
    }
}
