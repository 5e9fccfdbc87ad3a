using UnityEngine;

/// <summary>
/// A fire that goes out when a particle collision reaches it.
/// </summary>
public class ExtinguishableFire : MonoBehaviour
{
    public void Extinguish()
    {
        gameObject.SetActive(false);
    }
}
