// The host's part: loads the scene, runs frames in real time, turns each key press into a tap and
// prints what the screen shows once a second of game time.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

PlayerPrefs.FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "rings-playerprefs.txt");
Console.WriteLine("Any key taps, Escape quits.");
var scene = GameScene.Load();
var clock = Stopwatch.StartNew();
double lastFrame = 0;
int taps = 0, lastPrint = 0;

while (true)
{
    while (Console.KeyAvailable)
    {
        if (Console.ReadKey(true).Key == ConsoleKey.Escape)
            return;
        taps++;
    }

    // A tap is one frame of contact; a frame without contact follows it, so each press counts once.
    Input.anyKey = !Input.anyKey && taps > 0;
    if (Input.anyKey)
        taps--;

    double now = clock.Elapsed.TotalSeconds;
    Engine.Step((float)(now - lastFrame));
    lastFrame = now;

    if (Time.time >= lastPrint + 1)
    {
        lastPrint = (int)Time.time;
        var score = scene.ScoreText;
        var player = scene.Player.transform;
        Console.WriteLine($"{lastPrint,4}s  score {score.text} ({(score.color.Equals(Color.yellow) ? "yellow" : "white")})" +
                          $"  player at {((Vector2)player.position).magnitude:0.00} scale {player.localScale.x:0.00}" +
                          $"  free hit: {(scene.PlayerRenderer.material == scene.FreeHitMaterial ? "on" : "off")}" +
                          (scene.ModifierText.text != "" ? $"  modifier: {scene.ModifierText.text}" : ""));
    }

    Thread.Sleep(Math.Max(0, (int)((lastFrame + 1 / 60.0 - clock.Elapsed.TotalSeconds) * 1000)));
}
