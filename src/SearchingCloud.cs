/*
 * Counts seconds while the object is enabled and shows them as mm:ss in the Text on its second
 * child. The count resumes from GameController.SilentCounter and is written back on disable, so it
 * carries across enable cycles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SearchingCloud : MonoBehaviour {

    private Coroutine _lastRoutine;
    private int _count;

    private void OnEnable(){
        _lastRoutine = StartCoroutine(SearchTimer());
	}

    public string GetTimerValue(){
        int minutes = _count / 60;
		// Minutes are not wrapped, so 3725 seconds shows "62:05".
		return string.Format("{0:00}:{1:00}", _count / 60, _count - minutes * 60);
    }

    private void OnDisable(){
        if (_lastRoutine != null){
            StopCoroutine(_lastRoutine);
            GameController.Instance.SilentCounter = _count;
        }
    }

    private IEnumerator SearchTimer(){
        _count = GameController.Instance.SilentCounter;
        var wait = new WaitForSeconds(1);

        var timer = gameObject.transform.GetChild(1).GetComponent<Text>();
        while(true){
            int minutes = _count / 60;
            timer.text = string.Format("{0:00}:{1:00}", _count / 60, _count - minutes * 60);
            _count += 1;
            yield return wait;
        }
    }
}
