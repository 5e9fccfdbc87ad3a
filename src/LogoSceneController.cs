using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Logo screen: runs a glint across the logo once and reports when it has passed.
/// </summary>
public class LogoSceneController : MonoBehaviour
{
    private const float BlikTime = 1.5f;

    [SerializeField]
    private Image _blik;

    public void RunBlik(Action done)
    {
        StartCoroutine(Blik(done));
    }

    private IEnumerator Blik(Action done)
    {
        _blik.gameObject.SetActive(true);
        for (var time = 0f; time < BlikTime; time += Time.deltaTime)
        {
            _blik.fillAmount = time / BlikTime;
            yield return null;
        }
        _blik.gameObject.SetActive(false);

        done();
    }
}
