/*
 * The player orbiter hops outward one ring per new press. It restarts the simulation when it hits
 * an unshielded enemy or reaches the centre, and applies timed effects from pickups. Score lives
 * in a static counter that rings, enemies and pickups all raise; on restart it is folded into a
 * high score saved in PlayerPrefs. Each frame it redraws the score and material, reads input, and
 * animates the death drift while a restart runs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

public class PlayerController : OrbitalBehaviour
{
    private static PlayerController Instance;
    /// <summary>
    /// A floor of 20 that the saved value can only raise.
    /// </summary>
    private static int s_HighScore = 20;

    [Header("References")]
    [SerializeField] private MeshRenderer m_Renderer;
    [SerializeField] private Text m_ScoreText;
    [SerializeField] private Text m_ModifierText;
    [SerializeField] private Material m_DefaultMaterial;
    [SerializeField] private Material m_FreeHitMaterial;

    [SerializeField] private PostProcessVolume m_PostProcessVolume;

    public static int s_PlayerScore = 0;
    private Vector3 m_SuicidePoint;
    private float m_DeathLerp;
    private bool m_HasFreeHitActive;
    private bool m_HasInvincibility;
    private bool m_KillingItself;
    private Color m_ModifierTextColor;
    private Coroutine m_ModifierFade;

    void Start()
    {
        // Merges the saved best into the floor; a missing key reads as 0.
        s_HighScore = Mathf.Max(s_HighScore, PlayerPrefs.GetInt("HighScore", 0));
        Instance = this;
        m_ModifierTextColor = m_ModifierText.color;
        // Makes this the object the manager tests every collision against.
        BehaviourManager.SetPlayer(this);
        RegisterObject(new OrbitalInitializer()
        {
            ObjectRadius = 0.1f,
            SpinSpeed = 0.2f
        });

        IsAttachedToRings = true;
    }

    void UpdateUI()
    {
        m_ScoreText.text = s_PlayerScore.ToString();
        // Turns yellow once the current score beats the best.
        m_ScoreText.color = s_PlayerScore > s_HighScore ? Color.yellow : Color.white;
        m_Renderer.material = m_HasFreeHitActive ? m_FreeHitMaterial : m_DefaultMaterial;
    }

    private void UpdatePlayerInput()
    {
        // Reacts only on the first frame of a press, so holding does not skip rings.
        if(GlobalInput.IsScreenClicked && BehaviourManager.AllowPlayerInput)
            AdvanceRing();
    }

    private void UpdateDeathState()
    {
        if(!m_KillingItself)
            return;

        // Drifts from the hit point outward along the same direction to radius 20, arriving after
        // 1 s; Lerp clamps there afterward.
        transform.position = Vector3.Lerp(m_SuicidePoint, m_SuicidePoint.normalized * 20, m_DeathLerp);
        m_DeathLerp += Time.deltaTime;
    }

    // Update is called once per frame
    public void Update()
    {
        UpdateUI();
        UpdatePlayerInput();
        UpdateDeathState();
    }

    private IEnumerator OnGrowPlayerModifier()
    {
        // Scales the mesh and its collision radius together for 15 s of real time, unaffected by
        // any time scale.
        transform.localScale *= 1.5f;
        ObjectRadiusMultiplier = 1.5f;

        yield return new WaitForSecondsRealtime(15f);

        transform.localScale /= 1.5f;
        ObjectRadiusMultiplier = 1f;
    }

    private IEnumerator OnShrinkPlayerModifier()
    {
        transform.localScale *= 0.6f;
        ObjectRadiusMultiplier = 0.6f;

        yield return new WaitForSecondsRealtime(15f);

        transform.localScale /= 0.6f;
        ObjectRadiusMultiplier = 1f;
    }

    private IEnumerator TriggerInvincibility()
    {
        // Spends the shield on a hit and gives 1 s of immunity, so the same enemy, still
        // overlapping in later fixed steps, does not end the run.
        m_HasFreeHitActive = false;
        m_HasInvincibility = true;

        yield return new WaitForSecondsRealtime(1f);

        m_HasInvincibility = false;
    }

    private IEnumerator OnModifierPickup()
    {
        var start = TranslateToVector3();
        // The end point lies 3 units toward the centre: a start at (5,0,0) gives (-1,0,0)·3 +
        // start = (2,0,0).
        var end = Vector3.zero - start;
        end.Normalize();
        end *= 3f;
        end += start;

        m_ModifierText.transform.position = start;

        var startColor = m_ModifierTextColor;
        var endColor = m_ModifierTextColor;
        endColor.a = 0;

        // Lerp grows by deltaTime/2, so the fade and slide take about 2 s.
        for(float lerp = 0; lerp < 1; lerp += Time.deltaTime / 2f)
        {
            m_ModifierText.color = Color.Lerp(startColor, endColor, lerp);
            m_ModifierText.transform.position = Vector3.Lerp(start, end, lerp);

            yield return new WaitForEndOfFrame();
        }

        // Restores full opacity so the next pickup's text starts visible.
        m_ModifierText.color = startColor;
        m_ModifierText.text = "";

        yield return null;
    }

    protected override void OnOrbitalCollision(OrbitalBehaviour other)
    {
        if(!IsAttachedToRings)
            return;

        if(other.CompareTag("Enemy"))
        {
            if(m_HasInvincibility)
                return;

            if(m_HasFreeHitActive)
            {
                StartCoroutine(TriggerInvincibility());
                return;
            }

            // The restart runs alongside the drift that the flags below start from the current
            // position.
            StartCoroutine(BehaviourManager.RestartSimulation());
            m_SuicidePoint = transform.position;
            m_KillingItself = true;
            m_DeathLerp = 0;
        }
        else if(other.CompareTag("PlayerMod"))
        {
            // Anything tagged PlayerMod must be a PlayerModifier, or this cast throws.
            var modifier = (PlayerModifier)other;
            m_ModifierText.text = PlayerModifier.ModifierToString(modifier.Modifier);
            // Stops the previous fade so only one coroutine animates the text.
            if(m_ModifierFade != null)
                StopCoroutine(m_ModifierFade);
            m_ModifierFade = StartCoroutine(OnModifierPickup());

            switch(modifier.Modifier)
            {
                case PlayerModifier.Modifiers.GainPoints:
                    s_PlayerScore += 100;
                    break;
                case PlayerModifier.Modifiers.FreeHit:
                    m_HasFreeHitActive = true;
                    break;
                case PlayerModifier.Modifiers.GrowPlayer:
                    StartCoroutine(OnGrowPlayerModifier());
                    break;
                case PlayerModifier.Modifiers.ShrinkPlayer:
                    StartCoroutine(OnShrinkPlayerModifier());
                    break;
                case PlayerModifier.Modifiers.SpeedUp:
                    StartCoroutine(BehaviourManager.StartPlayerSpeedupModifier());
                    break;
                case PlayerModifier.Modifiers.ClearAllEnemies:
                    EnemyController.KillAllEnemies();
                    break;
                default:
                    Debug.Log($"Collision with unknown modifier occured [{modifier.Modifier}]");
                    break;
            }
        }
        else
        {
            Debug.Log("Unknown collision occured");
        }
    }

    protected override void OnSimulationRestart()
    {
        m_KillingItself = false;
        m_Renderer.enabled = true;
        m_HasFreeHitActive = false;
        m_Renderer.material.color = Color.green;
        // Saves the best score before zeroing the current one.
        s_HighScore = System.Math.Max(s_HighScore, s_PlayerScore);
        PlayerPrefs.SetInt("HighScore", s_HighScore);
        s_PlayerScore = 0;
    }

    protected override void OnReachCentre()
    {
        StartCoroutine(BehaviourManager.RestartSimulation());
    }

    public static void AttachPlayer()
    {
        Instance.IsAttachedToRings = true;
    }
}
