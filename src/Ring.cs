/*
 * Tags a ring object with the ID that orbiters use to find its scale.
 */
using UnityEngine;

public class Ring : MonoBehaviour
{
    public int m_ID;
}
