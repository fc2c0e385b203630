// The host's part: holds the game's scene and runs frames from typed lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>Scene 0: one GameObject with the game and its palette of 13 blank placeholder materials.</summary>
public static class EmberScene
{
    public static readonly int Index = Engine.AddScene(Build);
    public static Ember3DGame Game { get; private set; }

    static void Build()
    {
        var palette = new Material[13];
        for (int i = 0; i < palette.Length; i++) palette[i] = new Material { name = "Blank placeholder " + i };
        Game = new GameObject("Ember Courier").AddComponent<Ember3DGame>(); Game.palette = palette;
    }
}

/// <summary>Runs lines of the form FRAMES [KEY ...] [look:DX] [slide:V] [blur|focus] [click:TEXT].</summary>
public class Session
{
    public bool Quit { get; private set; }

    public Session() { Application.quitting += () => Quit = true; Engine.Load(EmberScene.Index); }

    /// <summary>Runs one line and returns the texts the last OnGUI pass drew, or null for a blank or # line.</summary>
    public IReadOnlyList<string> Run(string line)
    {
        int clickAt = line.IndexOf("click:", StringComparison.Ordinal);
        string[] words = (clickAt < 0 ? line : line[..clickAt]).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith('#')) return null;
        int frames = int.Parse(words[0]); var held = new HashSet<string>(); float? look = null;
        GUI.slide = null;
        foreach (var word in words[1..])
        {
            if (word.StartsWith("look:")) look = float.Parse(word[5..], CultureInfo.InvariantCulture);
            else if (word.StartsWith("slide:")) GUI.slide = float.Parse(word[6..], CultureInfo.InvariantCulture);
            else if (word is "blur" or "focus") Engine.Focus(word == "focus");
            else if (typeof(Keyboard).GetProperty(word + "Key") != null) held.Add(word + "Key");
            else throw new ArgumentException("unknown word: " + word);
        }
        foreach (var key in typeof(Keyboard).GetProperties())
            if (key.PropertyType == typeof(ButtonControl)) ((ButtonControl)key.GetValue(Keyboard.current)).Press(held.Contains(key.Name));
        Mouse.current.rightButton.Press(look != null); Mouse.current.delta.value = new Vector2(look ?? 0, 0);
        GUI.click = clickAt < 0 ? null : line[(clickAt + 6)..].Trim();
        for (int i = 0; i < frames && !Quit; i++) Engine.Frame();
        return GUI.drawn.ToArray();
    }
}
