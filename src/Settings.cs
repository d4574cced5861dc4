/*
 * Inspector-tuned speeds and prefabs, read through a static instance set in Start; the manager's
 * spawning and movement dereference it. RadiusSpeed is radians per second before the spin and
 * time-scale multipliers.
 */
using UnityEngine;

public class Settings : MonoBehaviour
{
    public static Settings Instance;

    [field: SerializeField, Range(0, 2 * Mathf.PI)] public float RadiusSpeed { get; private set; } = 2.0f;
    [field: SerializeField, Range(0, 2)]            public float DistanceSpeed { get; private set; } = 0.6f;
    [field: SerializeField, Range(0, 1)]            public float GapDistance { get; private set; } = 0.3f;

    [field: SerializeField] public GameObject RingPrefab { get; private set; }
    [field: SerializeField] public GameObject EnemyPrefab { get; private set; }
    [field: SerializeField] public GameObject ModifierPrefab { get; private set; }

    private void Start()
    {
        Instance = this;
    }
}
