/*
 * Exposes the serialized transform where a genius model is placed.
 */
using UnityEngine;
using Localization;

public class TheBook : MonoBehaviour
{
    [SerializeField]
    private Transform geniusPlace;


    public Transform GetGeniusPlace()
    {
        return geniusPlace;
    }
}
