using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Manager = OrbitalBehaviour.BehaviourManager;
using Modifiers = PlayerModifier.Modifiers;

/// <summary>
/// Each test starts the program afresh, with the scripts' statics as a new process has them, loads the
/// scene that the example plays and steps it at 60 frames a second.
/// </summary>
public class GameTests
{
    private const float Frame = 1 / 60f;
    private GameScene m_Scene;

    public GameTests()
    {
        typeof(PlayerController).GetField("s_HighScore", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 20);
        PlayerController.s_PlayerScore = 0;
        PlayerPrefs.FilePath = null;
        Input.anyKey = Input.mouseButton0Held = false;
        Input.touchCount = 0;
    }

    private void Start(float seconds)
    {
        m_Scene = GameScene.Load();
        Run(seconds);
    }

    private static void Run(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds / Frame); i++)
            Engine.Step(Frame);
    }

    private int PlayerRing => Engine.Get<int>(m_Scene.Player, "m_AttachedRing");
    private static Ring NewestRing => Engine.Live<Ring>().OrderBy(ring => ring.m_ID).Last();
    private static float Distance(Component component) => ((Vector2)component.transform.position).magnitude;

    /// <summary>
    /// How many times the normal speed the newest ring shrinks at over the next frame.
    /// </summary>
    private static float SpeedFactor()
    {
        var ring = NewestRing.transform;
        float scale = ring.localScale.x;
        Engine.Step(Frame);
        return (scale - ring.localScale.x) / Frame / Settings.Instance.DistanceSpeed;
    }

    /// <summary>
    /// Steps to just after a ring has left, so that no ring leaves, and scores, in the next frames.
    /// </summary>
    private static void AwayFromRingRemoval()
    {
        while (Engine.Live<Ring>().Min(ring => ring.transform.localScale.x) < 0.6f)
            Engine.Step(Frame);
    }

    /// <summary>
    /// Lets a new copy of prefab start, then puts it on the player's ring and angle, as the inspector would.
    /// </summary>
    private T PlaceOnPlayer<T>(GameObject prefab) where T : OrbitalBehaviour
    {
        var placed = UnityEngine.Object.Instantiate(prefab, new GameObject("Placed").transform).GetComponentInChildren<T>();
        Engine.Step(Frame);
        foreach (var field in new[] { "m_AttachedRing", "m_DistanceAlongCircumference", "m_DistanceFromCentre" })
            Engine.Set(placed, field, Engine.Get<object>(m_Scene.Player, field));
        return placed;
    }

    private PlayerModifier PlaceModifier(Modifiers kind)
    {
        var modifier = PlaceOnPlayer<PlayerModifier>(Settings.Instance.ModifierPrefab);
        Engine.Set(modifier, nameof(PlayerModifier.Modifier), kind);
        return modifier;
    }

    /// <summary>
    /// Two frames hold at least one fixed step, where the manager tests for contact.
    /// </summary>
    private static void Touch() => Run(2 * Frame);

    private void Pick(Modifiers kind)
    {
        PlaceModifier(kind);
        Touch();
    }

    private void Hit()
    {
        PlaceOnPlayer<EnemyController>(Settings.Instance.EnemyPrefab);
        Touch();
    }

    [Fact]
    public void StartupSweepEndsWithRingsOut()
    {
        Start(4);
        Assert.True(Manager.AllowPlayerInput);
        Assert.True(Manager.IsSimulationRunning);
        Assert.NotEmpty(Engine.Live<LineRenderer>());
        Assert.All(Engine.Live<LineRenderer>(), line =>
        {
            Assert.Equal(100, line.positionCount);
            Assert.Equal(1, line.startColor.a);
        });
    }
}
