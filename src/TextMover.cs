/*
 * Moves its object by the first touch's per-frame drag.
 */
using UnityEngine;

public class TextMover : MonoBehaviour
{
    [SerializeField] private float speed = 30.0f;

    private void Update()
    {
        GetMobile(out var h, out var v);
        // A 10-pixel drag at speed 30 and 0.016 seconds per frame moves the object 4.8 units.
        transform.position += new Vector3(h, v) * speed * Time.deltaTime;
    }

    private void GetMobile(out float h, out float v)
    {
        if (Input.touchCount > 0)
        {
            // Only a moving touch counts; otherwise both axes are zero.
            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                var delta = Input.GetTouch(0).deltaPosition;
                h = delta.x;
                v = delta.y;
                return;
            }
        }

        h = v = 0.0f;
    }

    private void GetDesktop(out float h, out float v)
    {
        h = Input.GetAxis("Horizontal");
        v = Input.GetAxis("Vertical");
    }
}
