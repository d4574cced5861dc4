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
    /// <summary>
    /// A frame of 1/60 ≈ 0.0167 s is shorter than FixedStep 0.02, so a frame runs zero or one
    /// FixedUpdate. A remainder below 0.02 plus 0.0167 stays under 0.04.
    /// </summary>
    private const float Frame = 1 / 60f;
    private GameScene m_Scene;

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test. It sets the high
    /// score to 20, which several asserts below rely on.
    /// </summary>
    public GameTests()
    {
        // s_HighScore is private, so it is set by reflection. If the field were not found,
        // GetField would return null and this line would throw.
        typeof(PlayerController).GetField("s_HighScore", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 20);
        PlayerController.s_PlayerScore = 0;
        // Setting FilePath also drops the cached ints, so with null nothing is read from or
        // written to disk and nothing is kept from an earlier test.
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
        // The seconds are rounded to whole frames: 0.45 s gives 27 frames, 0.1 s gives 6, and 0
        // gives none, so Start(0) only loads.
        for (int i = 0; i < Math.Round(seconds / Frame); i++)
            Engine.Step(Frame);
    }

    private int PlayerRing => Engine.Get<int>(m_Scene.Player, "m_AttachedRing");
    /// <summary>
    /// Last throws if no ring is live.
    /// </summary>
    private static Ring NewestRing => Engine.Live<Ring>().OrderBy(ring => ring.m_ID).Last();
    /// <summary>
    /// The Vector2 conversion drops z, so this is the distance from the centre in the x-y plane.
    /// </summary>
    private static float Distance(Component component) => ((Vector2)component.transform.position).magnitude;

    /// <summary>
    /// How many times the normal speed the newest ring shrinks at over the next frame.
    /// </summary>
    private static float SpeedFactor()
    {
        var ring = NewestRing.transform;
        float scale = ring.localScale.x;
        Engine.Step(Frame);
        // The drop in scale over one frame, divided by Frame, is the shrink rate in units per
        // second. Divided by DistanceSpeed it becomes a multiple: a drop of 2 × DistanceSpeed ×
        // Frame gives 2.
        return (scale - ring.localScale.x) / Frame / Settings.Instance.DistanceSpeed;
    }

    /// <summary>
    /// Steps to just after a ring has left, so that no ring leaves, and scores, in the next frames.
    /// </summary>
    private static void AwayFromRingRemoval()
    {
        // This waits until the smallest live ring is at least 0.6. Min throws if no ring is live.
        while (Engine.Live<Ring>().Min(ring => ring.transform.localScale.x) < 0.6f)
            Engine.Step(Frame);
    }

    /// <summary>
    /// Lets a new copy of prefab start, then puts it on the player's ring and angle, as the inspector would.
    /// </summary>
    private T PlaceOnPlayer<T>(GameObject prefab) where T : OrbitalBehaviour
    {
        // The step runs the copy's Start first, so the fields set below are the last values
        // written to its position.
        var placed = UnityEngine.Object.Instantiate(prefab, new GameObject("Placed").transform).GetComponentInChildren<T>();
        Engine.Step(Frame);
        // Get<object> boxes each value, and Set writes it back into a field of the same name. Each
        // of the three names must exist on T or a base type, or Field throws
        // MissingFieldException.
        foreach (var field in new[] { "m_AttachedRing", "m_DistanceAlongCircumference", "m_DistanceFromCentre" })
            Engine.Set(placed, field, Engine.Get<object>(m_Scene.Player, field));
        return placed;
    }

    private PlayerModifier PlaceModifier(Modifiers kind)
    {
        var modifier = PlaceOnPlayer<PlayerModifier>(Settings.Instance.ModifierPrefab);
        // Engine.Set finds Modifier whether it is a plain field or an auto-property's backing
        // field.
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
            // Every ring line has 100 points and is fully opaque once the sweep is over.
            Assert.Equal(100, line.positionCount);
            Assert.Equal(1, line.startColor.a);
        });
    }

    [Fact]
    public void RingsSpawnShrinkAndLeaveAtTheCentre()
    {
        Start(3.2f);
        Assert.Equal(0, PlayerController.s_PlayerScore);
        Run(1);
        int score = PlayerController.s_PlayerScore, newest = NewestRing.m_ID, count = Engine.Live<Ring>().Count;
        Run(3);
        int spawned = NewestRing.m_ID - newest;
        // Nine or ten new IDs in 3 s is about one ring every 0.3 s.
        Assert.InRange(spawned, 9, 10);
        // The rings that left equal the old count plus those spawned minus those now live, and
        // each scores one point. For example, with 12 live, 10 spawned and 13 live now, 9 left and
        // the score rises by 9.
        Assert.Equal(count + spawned - Engine.Live<Ring>().Count, PlayerController.s_PlayerScore - score);
        Assert.InRange(NewestRing.transform.localScale.x, 11.8f, 12f);
        Assert.Equal(1f, SpeedFactor(), 2);
        foreach (var ring in Engine.Live<Ring>())
        {
            float scale = ring.transform.localScale.x;
            var line = ring.GetComponentInChildren<LineRenderer>();
            Assert.InRange(scale, 0.5f, 12f);
            // Point 0 lies on the x axis at the ring's scale, with z 10. Point 40 is also at that
            // distance from the centre.
            Assert.Equal(new Vector3(scale, 0, 10), line.GetPosition(0));
            Assert.Equal(scale, ((Vector2)line.GetPosition(40)).magnitude, 3);
            // Red follows (scale − 0.5) / 4, clamped: scale 2.5 gives 0.5, and 4.5 or more gives
            // 1.
            Assert.Equal(Math.Clamp((scale - 0.5f) / 4, 0, 1), line.startColor.r, 3);
            Assert.Equal(line.startColor, line.endColor);
        }
    }

    [Fact]
    public void ObjectsFollowTheirRingAndSpin()
    {
        Start(4);
        var ring = Engine.Live<Ring>().Single(r => r.m_ID == PlayerRing);
        float angle = Engine.Get<float>(m_Scene.Player, "m_DistanceAlongCircumference");
        Run(1);
        Assert.Equal(ring.transform.localScale.x, Distance(m_Scene.Player), 3);
        float turned = Engine.Get<float>(m_Scene.Player, "m_DistanceAlongCircumference") - angle;
        // Adding 2π before % 2π maps a turn that wrapped past 2π back into range. For example,
        // −6.0 becomes about 0.28.
        Assert.Equal(Settings.Instance.RadiusSpeed * 0.2f, (turned + 2 * Mathf.PI) % (2 * Mathf.PI), 2);

        // A ring ID not spawned yet: the player moves to the newest ring and reaches the centre.
        Engine.Set(m_Scene.Player, "m_AttachedRing", NewestRing.m_ID + 5);
        Engine.Step(Frame);
        Assert.Equal(NewestRing.m_ID, PlayerRing);
        Assert.False(Manager.AllowPlayerInput);
    }

    [Fact]
    public void EnemiesSpawnInPlayAndScoreAtTheCentreOnlyInPlay()
    {
        Start(3);
        Assert.Empty(Engine.Live<EnemyController>());
        Run(3);
        var enemies = Engine.Live<EnemyController>();
        Assert.NotEmpty(enemies);

        // Stepping away from a ring removal first means the only point gained below comes from the
        // enemy.
        AwayFromRingRemoval();
        int score = PlayerController.s_PlayerScore;
        Engine.Set(enemies[0], "m_AttachedRing", 0);
        Engine.Step(Frame);
        Assert.DoesNotContain(enemies[0], Engine.Live<EnemyController>());
        Assert.Equal(score + 1, PlayerController.s_PlayerScore);

        // After an unshielded hit the run is restarting, so the next enemy that reaches the centre
        // leaves without scoring.
        Hit();
        Engine.Set(enemies[1], "m_AttachedRing", 0);
        Engine.Step(Frame);
        Assert.DoesNotContain(enemies[1], Engine.Live<EnemyController>());
        Assert.Equal(score + 1, PlayerController.s_PlayerScore);
    }

    [Fact]
    public void TapMovesThePlayerOutOneRing()
    {
        Start(4);
        // A key press as the terminal gives it lasts one frame; a held press is still one tap.
        var presses = new (Action<bool>, float)[] { (on => Input.anyKey = on, Frame), (on => Input.mouseButton0Held = on, 0.5f), (on => Input.touchCount = on ? 1 : 0, Frame) };
        foreach (var (press, seconds) in presses)
        {
            int ring = PlayerRing;
            press(true);
            Run(seconds);
            press(false);
            // Half a second released before the check lets the move finish.
            Run(0.5f);
            Assert.Equal(ring + 1, PlayerRing);
        }

        // In the restart sweep, on a frame that spawns no ring, the player stays pinned to the newest.
        Hit();
        // The loop ends on the frame a new ring appears, so the tap frame below comes right after
        // a spawn.
        for (int newest = NewestRing.m_ID; newest == NewestRing.m_ID;)
            Engine.Step(Frame);
        Input.anyKey = true;
        Engine.Step(Frame);
        Assert.Equal(NewestRing.m_ID, PlayerRing);
    }

    [Fact]
    public void EnemyHitRestartsTheRunUnlessShielded()
    {
        Start(4);
        Pick(Modifiers.FreeHit);
        Assert.Same(m_Scene.FreeHitMaterial, m_Scene.PlayerRenderer.material);
        Hit();
        Assert.NotSame(m_Scene.FreeHitMaterial, m_Scene.PlayerRenderer.material);
        Run(0.5f);
        Hit();
        Assert.True(Manager.AllowPlayerInput);

        // Later hits find no shield. This one, with a score of 30, starts the restart that the
        // asserts below follow.
        Run(1);
        PlayerController.s_PlayerScore = 30;
        var impact = m_Scene.Player.transform.position;
        Hit();
        Assert.False(Manager.AllowPlayerInput);
        Run(0.5f);
        Assert.True(Distance(m_Scene.Player) > ((Vector2)impact).magnitude + 3);
        // The player is thrown outward along the line through the impact: the normalized
        // directions differ by under 0.05.
        Assert.Equal(0, ((Vector2)(m_Scene.Player.transform.position.normalized - impact.normalized)).magnitude, 1);
        Run(2);
        Assert.Equal(0, PlayerController.s_PlayerScore);
        // 30 beats the preset 20, so the restart saves it.
        Assert.Equal(30, PlayerPrefs.GetInt("HighScore", 0));
    }

    [Fact]
    public void ReachingTheCentreRestartsTheRun()
    {
        Start(4);
        int ring = PlayerRing;
        // The 900 frames, 15 s, bound the wait so a failing run still ends.
        for (int i = 0; i < 900 && Manager.AllowPlayerInput; i++)
            Engine.Step(Frame);
        Assert.False(Manager.AllowPlayerInput);
        Assert.DoesNotContain(Engine.Live<Ring>(), r => r.m_ID == ring);

        int score = PlayerController.s_PlayerScore;
        Run(2.5f);
        Assert.Equal(0, PlayerController.s_PlayerScore);
        // The saved high score is the larger of the preset 20 and the score when the player
        // reached the centre.
        Assert.Equal(Math.Max(20, score), PlayerPrefs.GetInt("HighScore", 0));
        Run(1);
        Assert.True(Manager.AllowPlayerInput);
        Assert.True(Manager.IsSimulationRunning);
    }

    [Fact]
    public void ModifiersComeWithAboutOneRingIn25InPlay()
    {
        Start(3);
        Assert.Empty(Engine.Live<PlayerModifier>());
        var seen = new System.Collections.Generic.HashSet<PlayerModifier>();
        // 6000 frames are 100 s. At the 9–10 rings per 3 s seen above that is about 300–330 rings,
        // or roughly 12–13 modifiers at one in 25. The HashSet counts each modifier once however
        // many frames it lives.
        for (int i = 0; i < 6000; i++)
        {
            Engine.Step(Frame);
            seen.UnionWith(Engine.Live<PlayerModifier>());
        }

        Assert.InRange(seen.Count, 1, 30);
    }

    [Fact]
    public void PickupShowsItsNameAndApplies()
    {
        Start(6);
        AwayFromRingRemoval();
        int score = PlayerController.s_PlayerScore;
        var modifier = PlaceModifier(Modifiers.GainPoints);
        Touch();
        Assert.DoesNotContain(modifier, Engine.Live<PlayerModifier>());
        Assert.Equal(score + 100, PlayerController.s_PlayerScore);
        Assert.Equal("100 Points", m_Scene.ModifierText.text);
        float distance = Distance(m_Scene.ModifierText);
        Run(1);
        Assert.InRange(m_Scene.ModifierText.color.a, 0.4f, 0.6f);
        // Over one second the text has faded to about half alpha and moved about 1.5 units closer
        // to the centre.
        Assert.InRange(Distance(m_Scene.ModifierText), distance - 1.6f, distance - 1.4f);

        // A second pickup while the first text fades: its text shows in full and fades on its own.
        AwayFromRingRemoval();
        PlaceModifier(Modifiers.ClearAllEnemies);
        var enemies = Engine.Live<EnemyController>();
        score = PlayerController.s_PlayerScore;
        Touch();
        Assert.NotEmpty(enemies);
        // Every enemy live before the pickup is gone, and each one scored a point.
        Assert.Empty(enemies.Intersect(Engine.Live<EnemyController>()));
        Assert.Equal(score + enemies.Count, PlayerController.s_PlayerScore);
        Run(1.2f);
        Assert.Equal("Clear all enemies", m_Scene.ModifierText.text);
        // At 1.2 s the second text is still partly visible, and 1 s later it is cleared with alpha
        // back at 1.
        Assert.InRange(m_Scene.ModifierText.color.a, 0.3f, 0.5f);
        Run(1);
        Assert.Equal("", m_Scene.ModifierText.text);
        Assert.Equal(1, m_Scene.ModifierText.color.a);
    }

    [Fact]
    public void GrowAndShrinkLastFifteenSecondsAndOverlapBackToSize()
    {
        Start(4);
        Pick(Modifiers.GrowPlayer);
        // Worked through: grow gives 1.5, and shrink 5 s later gives 1.5 × 0.6 = 0.9. 10.5 s on,
        // grow has lasted past 15 s and only shrink's 0.6 remains. 5 s more and shrink has ended
        // too, so the scale is back to 1.
        Assert.Equal(1.5f, m_Scene.Player.transform.localScale.x, 3);
        Run(5);
        Pick(Modifiers.ShrinkPlayer);
        Assert.Equal(0.9f, m_Scene.Player.transform.localScale.x, 3);
        Run(10.5f);
        Assert.Equal(0.6f, m_Scene.Player.transform.localScale.x, 3);
        Run(5);
        Assert.Equal(1f, m_Scene.Player.transform.localScale.x, 3);
    }

    [Fact]
    public void OverlappingBoostsReturnTheSpeedToWhereItWas()
    {
        Start(4);
        // A restart sets the speed outright, so a boost that it cuts short changes it no more.
        Pick(Modifiers.SpeedUp);
        Hit();
        Run(3.5f);
        Pick(Modifiers.SpeedUp);
        Run(2);
        Pick(Modifiers.SpeedUp);
        // Off the rings, so that the run does not restart and reset the speed.
        Engine.Set(m_Scene.Player, "IsAttachedToRings", false);
        // The waits add up, so the checks fall about 0.5, 8.5, 10.5, 13.5 and 15.5 s after the
        // third pickup, plus the measuring frames, ending back at the normal speed.
        foreach (var (wait, factor) in new[] { (0.5f, 2.25f), (8, 3), (2, 4), (3, 2), (2, 1) })
        {
            Run(wait);
            Assert.Equal(factor, SpeedFactor(), 2);
        }
    }

    [Fact]
    public void ScoreTextTurnsYellowAboveTheHighScore()
    {
        Start(1);
        // 20 equals the preset high score and stays white; 21 is above it and turns yellow.
        PlayerController.s_PlayerScore = 20;
        Engine.Step(Frame);
        Assert.Equal("20", m_Scene.ScoreText.text);
        Assert.Equal(Color.white, m_Scene.ScoreText.color);
        PlayerController.s_PlayerScore = 21;
        Engine.Step(Frame);
        Assert.Equal("21", m_Scene.ScoreText.text);
        Assert.Equal(Color.yellow, m_Scene.ScoreText.color);
    }

    [Fact]
    public void HighScoreComesFromPlayerPrefsAndIsSavedAtRestart()
    {
        string file = Path.GetTempFileName();
        // PlayerPrefs reads one key=value pair per line.
        File.WriteAllText(file, "HighScore=50");
        PlayerPrefs.FilePath = file;
        Start(1);
        PlayerController.s_PlayerScore = 50;
        Engine.Step(Frame);
        // A score of 50 stays white only because the file's 50 replaced the constructor's 20.
        Assert.Equal(Color.white, m_Scene.ScoreText.color);

        PlayerController.s_PlayerScore = 70;
        Run(2);
        // Read from the file again, as the next start of the program does.
        PlayerPrefs.FilePath = file;
        int saved = PlayerPrefs.GetInt("HighScore", 0);
        // The file is deleted before the assert, so a failing assert still leaves no temp file.
        File.Delete(file);
        Assert.Equal(70, saved);
    }

    [Fact]
    public void ScreenIsHeldAfterHalfASecondOfUnbrokenContact()
    {
        Start(0);
        Input.anyKey = true;
        // 27 frames, 0.45 s, is under half a second; 6 more make 0.55 s. A single released frame
        // resets the hold, and the next press starts counting from zero.
        Run(0.45f);
        Assert.False(GlobalInput.IsScreenHeld);
        Run(0.1f);
        Assert.True(GlobalInput.IsScreenHeld);
        Input.anyKey = false;
        Engine.Step(Frame);
        Assert.False(GlobalInput.IsScreenHeld);
        Input.anyKey = true;
        Engine.Step(Frame);
        Assert.False(GlobalInput.IsScreenHeld);
    }
}
