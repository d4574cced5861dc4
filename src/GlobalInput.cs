/*
 * Tracks one pressed state that counts the mouse, any key or a touch, on a hidden object that
 * persists across scenes and is created before the first scene loads. It offers two static
 * queries: a press that began this frame, and a press held for more than half a second.
 */
using UnityEngine;

public static class GlobalInput
{
    private class InputTracker : MonoBehaviour
    {
        private bool m_IsContact;
        private bool m_TouchStartedThisFrame;
        private float m_HeldTime;

        private void Start()
        {
            DontDestroyOnLoad(gameObject);
        }

        private static bool IsPressedInternal()
        {
            return Input.GetMouseButton(0) || Input.anyKey || Input.touchCount != 0;
        }

        private void Update()
        {
            float lastHeldTime = m_HeldTime;
            // Held time drops to zero on release and grows only while pressed, using unscaled time
            // so Time.timeScale has no effect.
            m_HeldTime = 0;

            if(!IsPressedInternal())
            {
                m_IsContact = false;
                m_TouchStartedThisFrame = false;
                return;
            }
            
            // True only on the first frame of contact.
            m_TouchStartedThisFrame = !m_IsContact;

            m_IsContact = true;
            m_HeldTime = lastHeldTime + Time.unscaledDeltaTime;
        }

        public bool _IsScreenClicked() { return m_TouchStartedThisFrame; }
        public bool _IsScreenHeld() { return m_IsContact && m_HeldTime > 0.5f; }
    }

    private static InputTracker s_InputTracker;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Initialize()
    {
        s_InputTracker = new GameObject("InputTracker").AddComponent<InputTracker>();
    }

    public static bool IsScreenClicked { get { return s_InputTracker._IsScreenClicked(); } }
    public static bool IsScreenHeld { get { return s_InputTracker._IsScreenHeld(); } }
}
