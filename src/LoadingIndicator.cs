/*
 * Shows or hides its own GameObject, with the Animator enabled only while shown. Show activates
 * the object first, which runs Awake if it has not yet run, so the Animator reference is set
 * before it is enabled.
 */
using UnityEngine;

public class LoadingIndicator : MonoBehaviour
{
    private Animator _animator;

    private void Awake()
    {
        _animator = gameObject.GetComponent<Animator>();
    }

    public void Show()
    {
        gameObject.SetActive(true);
        _animator.enabled = true;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        _animator.enabled = false;
    }
}
