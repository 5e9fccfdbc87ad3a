/*
 * Moves its object up and down endlessly between local heights 3 and -3 at speed units per second,
 * started from Start.
 */
using System.Collections;
using UnityEngine;

public class ScrollCamera : MonoBehaviour
{
    public float speed;
    Vector3 targetPos;

    void Start()
    {
        StartCoroutine(MovingCamera());
    }

    IEnumerator MovingCamera()
    {
        while (true)
        {
            targetPos = new Vector3(transform.localPosition.x, 3, transform.localPosition.z);
            // Each leg stops on the first frame past its limit, so y can overshoot slightly.
            while (transform.localPosition.y < 3)
            {
                transform.localPosition += Vector3.up * speed * Time.deltaTime;
                yield return null;
            }

            targetPos = new Vector3(transform.localPosition.x, -3, transform.localPosition.z);
            while (transform.localPosition.y > -3)
            {
                transform.localPosition += Vector3.down * speed * Time.deltaTime;
                yield return null;
            }
        }
    }
}
