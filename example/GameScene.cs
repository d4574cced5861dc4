// Builds the scene that Unity would load from the game's scene file, with blank placeholders for art.
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// Holds what the host and the tests read after a load: the player, its renderer, the two texts and
/// the free-hit material, which is compared by reference.
/// </summary>
public class GameScene
{
    public PlayerController Player;
    public MeshRenderer PlayerRenderer;
    public Material FreeHitMaterial;
    public Text ScoreText;
    public Text ModifierText;

    /// <summary>
    /// Starts a fresh run: the BeforeSceneLoad methods first, then the scene's objects.
    /// </summary>
    public static GameScene Load()
    {
        // Start destroys the objects of every component left by an earlier Load, so the objects
        // below must be made after it.
        Engine.Start(typeof(PlayerController).Assembly);

        var settings = new GameObject("Settings").AddComponent<Settings>();
        // Prefabs never register with the engine, so they never start or update. Instantiate
        // copies their tag, which CompareTag on the copies then checks.
        Engine.Set(settings, nameof(Settings.RingPrefab), Prefab<LineRenderer>("Ring", "Untagged"));
        Engine.Set(settings, nameof(Settings.EnemyPrefab), Prefab<EnemyController>("Enemy", "Enemy"));
        Engine.Set(settings, nameof(Settings.ModifierPrefab), Prefab<PlayerModifier>("Modifier", "PlayerMod"));

        var player = new GameObject("Player");
        var scene = new GameScene
        {
            PlayerRenderer = player.AddComponent<MeshRenderer>(),
            Player = player.AddComponent<PlayerController>(),
            FreeHitMaterial = new Material(Shader.Find("Standard")),
            ScoreText = new GameObject("ScoreText").AddComponent<Text>(),
            ModifierText = new GameObject("ModifierText").AddComponent<Text>()
        };

        // Private serialized fields are set by name. A name found neither on the type nor on its
        // bases throws MissingFieldException.
        Engine.Set(scene.Player, "m_Renderer", scene.PlayerRenderer);
        Engine.Set(scene.Player, "m_ScoreText", scene.ScoreText);
        Engine.Set(scene.Player, "m_ModifierText", scene.ModifierText);
        Engine.Set(scene.Player, "m_DefaultMaterial", new Material(Shader.Find("Standard")));
        // The scene keeps this same instance, so comparing it by reference with the renderer's
        // material tells whether free hit is on.
        Engine.Set(scene.Player, "m_FreeHitMaterial", scene.FreeHitMaterial);
        Engine.Set(scene.Player, "m_PostProcessVolume", new GameObject("PostProcessing").AddComponent<PostProcessVolume>());
        return scene;
    }

    private static GameObject Prefab<T>(string name, string tag) where T : Component, new()
    {
        var prefab = Engine.Prefab(name);
        prefab.tag = tag;
        prefab.AddComponent<T>();
        return prefab;
    }
}
