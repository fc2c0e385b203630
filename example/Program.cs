// The start: reads lines from standard input, runs them as frames and prints what the screen shows.
using System;
using UnityEngine;

var session = new Session();
string line;
while (!session.Quit && (line = Console.ReadLine()) != null)
{
    try
    {
        var texts = session.Run(line);
        if (texts == null) continue;
        Console.WriteLine("-- frame " + Engine.frameCount + " --");
        foreach (var text in texts) Console.WriteLine(text);
    }
    catch (Exception e) when (e is FormatException or ArgumentException) { Console.WriteLine("? " + e.Message); }
}
if (session.Quit) Console.WriteLine("-- quit --");
