/*
 * Runs a coroutine from code that has no MonoBehaviour of its own. Each call creates a new
 * GameObject carrying a CoroutinerInstance, which survives scene loads and runs the enumerator.
 * The object destroys itself once the enumerator finishes.
 */
using System.Collections;
using UnityEngine;

public class Coroutiner
{
    public static Coroutine StartCoroutine(IEnumerator iterationResult)
    {
        GameObject go = new GameObject("Coroutiner");
        CoroutinerInstance instance = go.AddComponent(typeof(CoroutinerInstance)) as CoroutinerInstance;
        return instance.ProcessWork(iterationResult);
    }
}

public class CoroutinerInstance : MonoBehaviour
{
    private void Awake()
    {
        DontDestroyOnLoad(this);
    }

    public Coroutine ProcessWork(IEnumerator iterationResult)
    {
        return StartCoroutine(DestroyWhenComplete(iterationResult));
    }

    public IEnumerator DestroyWhenComplete(IEnumerator iterationResult)
    {
        // Yielding on the nested coroutine delays the Destroy until the wrapped work has
        // completed.
        yield return StartCoroutine(iterationResult);
        GameObject.Destroy(gameObject);
    }
}
