using UnityEngine;

/// <summary>
/// The book on the main screen; it moves while the player has skill points to spend.
/// </summary>
public class Book : MonoBehaviour
{
    [SerializeField] private Animator animator;

    public void StartAnimation()
    {
        animator.SetBool("Animate", true);
    }

    public void StopAnimation()
    {
        animator.SetBool("Animate", false);
    }
}
