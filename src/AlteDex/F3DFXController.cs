using UnityEngine;

namespace AlteDex
{
    // A car's weapon: its definition and upgrade, ammo and reload, and what it aims at.
    public class F3DFXController : MonoBehaviour
    {
    }
}
