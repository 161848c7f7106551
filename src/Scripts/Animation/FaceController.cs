/*
 * Fires the animator's "blink" trigger at random intervals drawn between blinkMinMax.x and
 * blinkMinMax.y seconds. A new interval is drawn after each blink.
 */
using UnityEngine;

public class FaceController : MonoBehaviour
{
    public Animator animator;
    public Vector2 blinkMinMax;

    private float timer;

    private void Start()
    {
        timer = Random.Range(blinkMinMax.x, blinkMinMax.y);
    }

    private void Update()
    {
        timer -= Time.deltaTime;

        if (timer < 0)
        {
            timer = Random.Range(blinkMinMax.x, blinkMinMax.y);
            animator.SetTrigger("blink");
        }
    }
}
