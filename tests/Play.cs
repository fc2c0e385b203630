using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the example's scene from typed lines, as a player does, and reads the game's own state by name.</summary>
public abstract class Play
{
    protected readonly Session session = new();
    protected IReadOnlyList<string> screen;
    protected static Ember3DGame Game => EmberScene.Game;

    protected IReadOnlyList<string> Run(params string[] lines) { foreach (var line in lines) screen = session.Run(line); return screen; }
    protected void Begin() => Run("1", "1 enter");
    protected bool Shows(string text) => screen.Any(t => t.Contains(text));
    protected static T Get<T>(string field) => (T)typeof(Ember3DGame).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Game);
    protected static Transform Courier => Get<Transform>("courier");
    protected static float Energy => Get<float>("energy");
    protected static void Place(float x, float y, float z) => Courier.position = new Vector3(x, y, z);
    protected static int Count(string name) => Engine.objects.Count(o => o.name.Contains(name));
    /// <summary>Stands the courier where spark i floats and lets one frame pass.</summary>
    protected void Collect(int i) { Courier.position = Get<List<Vector3>>("sparkHomes")[i] - Vector3.up * .9f; Run("1"); }
    /// <summary>Stands the courier beside beacon b's pedestal and presses E.</summary>
    protected void Light(int b) { Place(-1, .03f, Get<float[]>("beaconZ")[b] - 2); Run("1 e"); }
}
