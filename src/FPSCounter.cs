using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour
{
	// Update is called once per frame
	void Update ()
	{
	    // Shows instantaneous frame rate. Example: deltaTime 0.02 gives 50. Runs GetComponent
	    // every frame.
	    GetComponent<Text>().text = (int)(1f / Time.deltaTime) + "";
	}
}
