/*
 * Fades a screen overlay by playing one animator clip forward or backward through the
 * speed_multiplier float; events at the clip ends stop playback and fire the matching callback.
 */
using UnityEngine;
using UnityEngine.Events;
public class UI_FadeScreen : MonoBehaviour
{
    public Animator animator;

    public UnityAction onDarkAction;
    public UnityAction onTransparentAction;

    public void ToDark()
    {
        gameObject.SetActive(true);
        animator.SetFloat("speed_multiplier", 1f);
    }
    public void ToTransporent()
    {
        animator.SetFloat("speed_multiplier", -1f);
    }

    public void Animation_Begin()
    {

        // A value of -1 means the clip was running in reverse and is now fully transparent, so the
        // overlay is disabled before the callback runs.
        if (animator.GetFloat("speed_multiplier") == -1)
        {
            animator.SetFloat("speed_multiplier", 0);

            gameObject.SetActive(false);
            onTransparentAction?.Invoke();
        }
    }

    public void Animation_End()
    {

        if (animator.GetFloat("speed_multiplier") == 1)
        {
            animator.SetFloat("speed_multiplier", 0);

            onDarkAction?.Invoke();
        }
    }
}
