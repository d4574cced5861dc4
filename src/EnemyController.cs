/*
 * Enemy orbiters start on the newest ring at a random angle. They add a point when they reach the
 * centre while the simulation runs. A shared static list lets a pickup destroy them all at once,
 * scoring one point for each.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyController : OrbitalBehaviour
{
    private static readonly List<EnemyController> Instances = new List<EnemyController>();

    public static void KillAllEnemies()
    {
        // Destroy takes effect later in the frame, so OnDestroy's Remove does not change the list
        // during this loop.
        foreach(var enemy in Instances)
        {
            Destroy(enemy.gameObject);
            PlayerController.s_PlayerScore++;
        }

        Instances.Clear();
    }

    private void Start()
    {
        Instances.Add(this);
        RegisterObject(new OrbitalInitializer()
        {
            DistanceAlongCircumference = Random.Range(0f, 2 * Mathf.PI),
            ObjectRadius = 0.1f,
            SpinSpeed = 0.7f
        });
        transform.position = new Vector3(0, 0, -200);
    }

    protected override void OnReachCentre()
    {
        if (BehaviourManager.IsSimulationRunning)
            PlayerController.s_PlayerScore++;

        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        BehaviourManager.UnregisterOrbitalInstance(this);
        Instances.Remove(this);
    }
}
