/*
 * A pickup orbiter that picks one of six effects at random when it starts. It rides faster and
 * with a larger collision radius than enemies, and destroys itself on touching the player or
 * reaching the centre. PlayerController reads Modifier to apply the effect.
 */
using System;
using UnityEngine;

public class PlayerModifier : OrbitalBehaviour
{
    public enum Modifiers
    {
        GainPoints,
        FreeHit,
        GrowPlayer,
        ShrinkPlayer,
        ClearAllEnemies,
        SpeedUp
    }

    public Modifiers Modifier { get; private set; }
    private static readonly System.Random s_RandomGenerator = new System.Random();

    public static string ModifierToString(Modifiers mod)
    {
        switch(mod)
        {
            case Modifiers.GainPoints: return "100 Points";
            case Modifiers.FreeHit: return "Temporary Shield";
            case Modifiers.GrowPlayer: return "Grow Player";
            case Modifiers.ShrinkPlayer: return "Shrink Player";
            case Modifiers.ClearAllEnemies: return "Clear all enemies";
            case Modifiers.SpeedUp: return "Speed Boost";
            // Values outside the enum get a placeholder label instead of throwing.
            default: return "NULL";
        }
    }

    private static PlayerModifier.Modifiers GetRandomModifier()
    {
        // Next(n) returns 0 to n−1, so each enum member has equal odds.
        var values = Enum.GetValues(typeof(Modifiers));
        return (Modifiers) values.GetValue(s_RandomGenerator.Next(values.Length));
    }

    private void Start()
    {
        RegisterObject(new OrbitalInitializer()
        {
            DistanceAlongCircumference = UnityEngine.Random.Range(0f, 2 * Mathf.PI),
            ObjectRadius = 0.3f,
            SpinSpeed = 1.6f
        });

        // Sits off the play plane until the manager's placement sets z to 0.
        transform.position = new Vector3(0, 0, -100);
        Modifier = GetRandomModifier();
    }

    protected override void OnOrbitalCollision(OrbitalBehaviour other)
    {
        Destroy(gameObject);
    }

    protected override void OnReachCentre()
    {
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Keeps the manager from iterating this object after it is destroyed.
        BehaviourManager.UnregisterOrbitalInstance(this);
    }
}
