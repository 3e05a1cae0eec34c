using UnityEngine;

/// <summary>
/// Base of the game's behaviours that move their own transform a lot.
/// </summary>
public class NorvitiaMonoBehaviour : MonoBehaviour
{
    /// <summary>
    /// The object's transform. It is read straight from the component, so it is valid at once
    /// after a pool Spawn, before Awake, and on clones.
    /// </summary>
    public Transform trans
    {
        get { return transform; }
    }
}
