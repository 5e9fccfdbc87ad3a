/*
 * A component that holds a milestone value and its reward as two public integers.
 */
using UnityEngine;

public class Milestone : MonoBehaviour
{
    public int value;
    public int reward;
}
