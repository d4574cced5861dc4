/*
 * Runs a game in which objects ride shrinking rings toward the centre. A persistent manager spawns
 * rings on a timer, shrinks and redraws them each frame, and removes any ring below half scale.
 * Each registered object stores the ID of its ring. The manager copies that ring's scale into the
 * object's radius, advances its angle and places it in polar form, and calls OnReachCentre once
 * the ring is gone. FixedUpdate tests circles against the player only and spawns enemies.
 * Subclasses register in Start and override the virtual hooks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OrbitalBehaviour : MonoBehaviour
{
    public class BehaviourManager : MonoBehaviour
    {
        /// <summary>
        /// The single manager; every static member dereferences it, so they need OnApplicationStart
        /// to have run.
        /// </summary>
        private static BehaviourManager Instance;
        
        private Vector3[] m_PrecalculatedPositions; // Precalculated points on the unit circle with angle 1->359. Assuming evenly spaced points 
        /// <summary>
        /// Rolled for each ring. While true, FixedUpdate may spawn enemies; a false roll spawns one
        /// modifier instead.
        /// </summary>
        private bool m_CurrentRingAllowsSpawning;
        private bool m_IsSimulationRunning;
        private bool m_AllowPlayerInput;
        /// <summary>
        /// Multiplies ring shrink speed, angular speed and the spawn rate: 7 during a restart, 1
        /// while running, and higher during a speed boost.
        /// </summary>
        private float m_LocalDeltaTimeScale = 1f;
        /// <summary>
        /// Raised at both the start and the end of a restart, so a running speed-up coroutine can
        /// see that the scale was set outright.
        /// </summary>
        private int m_TimeScaleResets;
        private float m_TimeOfLastRingSpawn;
        /// <summary>
        /// ID of the newest, outermost ring. IDs rise by one with each spawn, starting at 1.
        /// </summary>
        private int m_LastGeneratedRing;
        
        private OrbitalBehaviour m_PlayerInstance;

        private GameObject m_ModifierParent;
        private GameObject m_EnemyParent;
        private GameObject m_RingParent;
        
        /// <summary>
        /// Maps ring ID to current scale and is rebuilt every Update. A missing ID means that ring
        /// was removed or has not been spawned.
        /// </summary>
        private readonly Dictionary<int, float> m_Distances            = new Dictionary<int, float>();
        private readonly List<OrbitalBehaviour> m_ObjectInstances      = new List<OrbitalBehaviour>();
        private readonly List<Ring> m_Rings                            = new List<Ring>();

        /// <summary>
        /// Vertex count for each ring line, and also the number of fixed steps a restart waits.
        /// </summary>
        private const int CirclePoints = 100;

        public static bool IsSimulationRunning { get { return Instance.m_IsSimulationRunning; } }
        public static bool AllowPlayerInput { get { return Instance.m_AllowPlayerInput; } }

        /// <summary>
        /// Boost phases are undone by division, so overlapping boosts compose. For example, 1 × 1.5
        /// × 1.5 = 2.25 falls back to 1 once both have finished. A restart sets the scale outright,
        /// so a boost that a restart has reset ends there.
        /// </summary>
        public static IEnumerator StartPlayerSpeedupModifier()
        {
            int resets = Instance.m_TimeScaleResets;
            Instance.m_LocalDeltaTimeScale *= 1.5f;
            yield return new WaitForSeconds(10f);
            if(resets != Instance.m_TimeScaleResets)
                yield break;
            Instance.m_LocalDeltaTimeScale /= 1.5f;

            // Second phase: after 10 s at 1.5×, the scale doubles for 5 s, for example from 1 to
            // 2, then divides back.
            Instance.m_LocalDeltaTimeScale *= 2f;
            yield return new WaitForSeconds(5f);
            if(resets != Instance.m_TimeScaleResets)
                yield break;
            Instance.m_LocalDeltaTimeScale /= 2f;

            yield break;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void OnApplicationStart()
        {
            GameObject managerObject = new GameObject("OrbitalManager");
            DontDestroyOnLoad(managerObject);

            Instance = managerObject.AddComponent<BehaviourManager>();
            // Ring redraws in Update index this table, so it must be filled before any ring
            // exists.
            Instance.PrecalculatePositions();
            Instance.StartCoroutine(RestartSimulation());
            Instance.m_ModifierParent = new GameObject("ModifierParent");
            Instance.m_EnemyParent    = new GameObject("EnemyHolder");
            Instance.m_RingParent     = new GameObject("RingHolder");
        }

        private void PrecalculatePositions()
        {
            m_PrecalculatedPositions = new Vector3[CirclePoints];

            for(int i = 0; i < m_PrecalculatedPositions.Length; i++)
            {
                // Each step is 359/100 = 3.59°, so point 99 sits at 355.41°. The line renderer's
                // loop flag draws the remaining gap back to 0°.
                m_PrecalculatedPositions[i] = new Vector3(Mathf.Cos(Mathf.Deg2Rad * (359.0f / CirclePoints) * i), 
                                                          Mathf.Sin(Mathf.Deg2Rad * (359.0f / CirclePoints) * i), 0.0f);
            }
        }

        public static IEnumerator RestartSimulation()
        {
            // Stops scoring and input and runs the rings at 7× while the board clears.
            Instance.m_IsSimulationRunning = false;
            Instance.m_AllowPlayerInput = false;
            Instance.m_LocalDeltaTimeScale = 7f;
            Instance.m_TimeScaleResets++;

            // Over 100 fixed steps the player is re-pinned to the newest ring, so it stays on the
            // outermost ring and does not reach the centre during the fast-forward.
            for(int idx = 0; idx < BehaviourManager.CirclePoints; idx++) 
            {
                if(Instance.m_PlayerInstance != null)
                    Instance.m_PlayerInstance.m_AttachedRing = Instance.m_LastGeneratedRing;

                yield return new WaitForFixedUpdate();
            }

            PlayerController.AttachPlayer();

            // Calls each registered object's restart hook; the player's hook saves the high score
            // and zeroes the score.
            foreach(var instance in Instance.m_ObjectInstances)
                instance.OnSimulationRestart();

            yield return new WaitForSeconds(1.3f);

            Instance.m_IsSimulationRunning = true;
            Instance.m_AllowPlayerInput = true;
            // Speed returns to 1, which also ends any speed boost that was running.
            Instance.m_LocalDeltaTimeScale = 1f;
            Instance.m_TimeScaleResets++;
        }

        private void SpawnNewRing()
        {
            var newObject = Instantiate(Settings.Instance.RingPrefab, m_RingParent.transform);
            // New rings start at scale 12 and shrink toward the 0.5 cutoff in Update.
            newObject.transform.localScale = new Vector3(12, 12, 1);
            var ring = newObject.AddComponent<Ring>();

            ring.m_ID = m_LastGeneratedRing + 1;

            m_Rings.Add(ring);
            LineRenderer lineRenderer = newObject.GetComponentInChildren<LineRenderer>();
            lineRenderer.loop         = true;
            lineRenderer.positionCount= CirclePoints;
            lineRenderer.startWidth   = 0.1f;
            lineRenderer.endWidth     = 0.1f;
            // Each ring owns its own material, which Update destroys along with the ring.
            lineRenderer.material    = new Material(Shader.Find("Sprites/Default"));

            m_LastGeneratedRing = ring.m_ID;
            m_TimeOfLastRingSpawn = Time.time;
            // Random.Range with ints excludes the upper bound, so 1 ring in 25 (0 of 0..24)
            // disallows enemies.
            m_CurrentRingAllowsSpawning = Random.Range(0, 25) != 0;

            if(!m_CurrentRingAllowsSpawning && m_AllowPlayerInput)
                Instantiate(Settings.Instance.ModifierPrefab, m_ModifierParent.transform);
        }

        private void Update()
        {
            // Faster time spawns rings more often. With the default GapDistance of 0.3, a ring
            // appears every 0.3 s at 1× and about every 0.043 s at 7×.
            if(Time.time - m_TimeOfLastRingSpawn > Settings.Instance.GapDistance / m_LocalDeltaTimeScale)
                SpawnNewRing();

            var ringsToRemove = new List<Ring>();
            m_Distances.Clear();

			foreach(var ring in m_Rings)
			{
                // With the default DistanceSpeed of 0.6 at 1×, a ring loses 0.6 scale per second,
                // so going from 12 to 0.5 takes about 19 s.
                float scaleDecreaseAmount = m_LocalDeltaTimeScale * Time.deltaTime * Settings.Instance.DistanceSpeed;
                ring.transform.localScale -= new Vector3(scaleDecreaseAmount, scaleDecreaseAmount, 0.0f);
                var lineRenderer = ring.GetComponentInChildren<LineRenderer>();

				for(int i = 0; i < CirclePoints; i++)
                    lineRenderer.SetPosition(i, new Vector3(m_PrecalculatedPositions[i].x * ring.transform.localScale.x,
                                                            m_PrecalculatedPositions[i].y * ring.transform.localScale.y, 10.0f));

                // Scale 4.5 or more draws white and 0.5 draws black. Scale 2.5 gives 0.5, a mid
                // grey.
                float rawColourLerp = (ring.transform.localScale.x - 0.5f) / 4f;
                Color colour = Color.Lerp(Color.black, Color.white, Mathf.Clamp01(rawColourLerp));

                // A ring below 0.5 still records its distance this frame. Its riders make one last
                // move, then find the ID missing next frame.
                if(ring.transform.localScale.x < 0.5f)
                {
                    if(m_IsSimulationRunning)
                        PlayerController.s_PlayerScore++;

                    ringsToRemove.Add(ring);
                }

                lineRenderer.startColor = colour;
                lineRenderer.endColor   = colour;
				m_Distances[ring.m_ID] = ring.transform.localScale.x;
			}

            // Removal waits until after the loop because m_Rings cannot change while it is being
            // enumerated.
            foreach(var rToDest in ringsToRemove)
            {
                m_Rings.Remove(rToDest);
                Destroy(rToDest.GetComponentInChildren<LineRenderer>().material);
                Destroy(rToDest.gameObject);
            }

            foreach(var instance in m_ObjectInstances)
            {
                if(!instance.IsAttachedToRings)
                    continue;

				float distance;
				// The object is first re-attached to the newest ring, then notified. Enemies and
				// modifiers destroy themselves, and the player starts a restart.
				if(!m_Distances.TryGetValue(instance.m_AttachedRing, out distance))
				{
					instance.m_AttachedRing = m_LastGeneratedRing;
                    instance.OnReachCentre();
					continue;
				}

                instance.m_DistanceFromCentre = distance;

                // Angle step in radians; RadiusSpeed times the object's spin gives its angular
                // speed at 1×.
                float angle = Time.deltaTime * m_LocalDeltaTimeScale * Settings.Instance.RadiusSpeed * instance.m_SpinSpeed;
                instance.m_DistanceAlongCircumference += angle;
                // Advancing by a positive step and taking the remainder keeps a non-negative angle
                // below 2π.
                instance.m_DistanceAlongCircumference %= 2 * Mathf.PI;

                instance.transform.position = instance.TranslateToVector3();
            }
        }

        private void FixedUpdate()
        {
			// Only player-versus-other pairs are tested, as circles whose radii include each
			// side's multiplier. Both sides are notified of a hit.
			foreach(var instance in m_ObjectInstances)
            {
                if(instance == m_PlayerInstance)
                    continue;

                Vector2 instancePos = instance.TranslateToVector3();
                Vector2 playerPos = m_PlayerInstance.TranslateToVector3();
                float distFromPlayer = (instancePos - playerPos).magnitude;
                float playerRadius = m_PlayerInstance.m_ObjectRadius * m_PlayerInstance.ObjectRadiusMultiplier;
                float instanceRadius = instance.m_ObjectRadius * instance.ObjectRadiusMultiplier;

				// For example, the player (0.1) and a modifier (0.3) touch when their centres are
				// within 0.4.
				if(distFromPlayer > playerRadius + instanceRadius)
					continue;
				
				m_PlayerInstance.OnOrbitalCollision(instance);
				instance.OnOrbitalCollision(m_PlayerInstance);
			}

            // Each fixed step has a 1-in-15 chance of spawning an enemy, but only while input is
            // allowed and the current ring permits it.
            if(Random.Range(0, 15) == 0 && m_AllowPlayerInput && m_CurrentRingAllowsSpawning)
                Instantiate(Settings.Instance.EnemyPrefab, m_EnemyParent.transform);
        }

        public static void UnregisterOrbitalInstance(OrbitalBehaviour instance) => Instance.m_ObjectInstances.Remove(instance);
        public static void RegisterOrbitalInstance(OrbitalBehaviour instance) 
        {
            // New objects start on the newest, outermost ring.
            instance.m_AttachedRing = Instance.m_LastGeneratedRing;
            Instance.m_ObjectInstances.Add(instance); 
        }
        public static void SetPlayer(OrbitalBehaviour player) { Instance.m_PlayerInstance = player; }
    }

    [Header("Orbital Information")]
    [SerializeField] private int m_AttachedRing = 0;
    [SerializeField] private float m_DistanceAlongCircumference;
    [SerializeField] private float m_DistanceFromCentre;
    [SerializeField] private float m_ObjectRadius = 0.1f;
    [SerializeField] private float m_SpinSpeed = 0.1f;
    [field: SerializeField] protected float ObjectRadiusMultiplier { get; set; } = 1f;
    /// <summary>
    /// When false, the manager neither moves the object nor checks its ring, and the player ignores
    /// collisions.
    /// </summary>
    [field: SerializeField] protected bool IsAttachedToRings { get; set; } = true;

    
    /// <summary>
    /// Called from each subclass's Start. Fields missing from the initializer keep their C#
    /// default, so the player starts at angle 0.
    /// </summary>
    protected void RegisterObject(OrbitalInitializer init)
    {
        BehaviourManager.RegisterOrbitalInstance(this);

        m_DistanceAlongCircumference = init.DistanceAlongCircumference;
        m_ObjectRadius = init.ObjectRadius;
        m_SpinSpeed = init.SpinSpeed;
    }

    /// <summary>
    /// Polar to Cartesian with z fixed at 0, so the z that subclasses set in Start is replaced on
    /// the first placement.
    /// </summary>
    public Vector3 TranslateToVector3() 
    {
        return new Vector3(m_DistanceFromCentre * Mathf.Cos(m_DistanceAlongCircumference),
                           m_DistanceFromCentre * Mathf.Sin(m_DistanceAlongCircumference), 0.0f);
    }

    protected virtual void OnOrbitalCollision(OrbitalBehaviour other) { }
    protected virtual void OnSimulationRestart() { }
    protected virtual void OnReachCentre() { }
    /// <summary>
    /// Moves to the ring spawned next, which is larger. If no ring with that ID exists yet, the
    /// next Update treats the object as having reached the centre.
    /// </summary>
    protected void AdvanceRing() { m_AttachedRing++; }
}
