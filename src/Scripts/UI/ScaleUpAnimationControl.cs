/*
 * Animates an object's scale between zero and one on a coroutine run by a caller-supplied
 * MonoBehaviour, optionally toggling the object's active state. ScaleUp and ScaleDown each stop
 * the opposite animation before starting their own, and they keep at most one coroutine per
 * direction in a field. That field is cleared when the animation ends. Scaling uses unscaled time,
 * so it also runs while the game is paused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
///     Скейлит слои
/// </summary>
public class ScaleUpAnimationControl : MonoBehaviour
{
    [SerializeField] private float speed = 1f;
    /// <summary>
    /// When true, ScaleUp activates the object first and a finished ScaleDown deactivates it.
    /// </summary>
    [SerializeField] private bool controlActivation = true;

    /// <summary>
    /// These handles belong to the starter that began them, so stopping must go through that same
    /// starter.
    /// </summary>
    private Coroutine scaleUpCoroutine;
    private Coroutine scaleDownCoroutine;

    /// <summary>
    ///     Раздуть слой
    /// </summary>
    public void ScaleUp(MonoBehaviour starter)
    {
        if (controlActivation) gameObject.SetActive(true);
        ScaleDownStop(starter);
        if (scaleUpCoroutine == null)
        {
            // Only x is checked, so a scale of (1, 0.5, 1) starts nothing. A scale-up that is
            // already running is not restarted.
            if (gameObject.transform.localScale.x != 1)
                scaleUpCoroutine = starter.StartCoroutine(
                    Scale_Coroutine(Vector3.one, () => { scaleUpCoroutine = null; }));
        }
    }

    /// <summary>
    /// Unity's Vector3 equality tolerates tiny differences, so a scale that MoveTowards has brought
    /// to one counts as ready.
    /// </summary>
    public bool ScaleUpReady()
    {
        return gameObject.transform.localScale == Vector3.one;
    }

    /// <summary>
    /// Jumps to full scale without stopping running coroutines or changing the active state.
    /// </summary>
    public void ScaleUpFast()
    {
        gameObject.transform.localScale = Vector3.one;
    }

    private void ScaleUpStop(MonoBehaviour starter)
    {
        if (scaleUpCoroutine != null)
        {
            starter.StopCoroutine(scaleUpCoroutine);
            scaleUpCoroutine = null;
        }
    }

    /// <summary>
    ///     Сдуть слой
    /// </summary>
    public void ScaleDown(MonoBehaviour starter)
    {
        ScaleUpStop(starter);
        if (scaleDownCoroutine == null)
        {
            // Only x is compared with 0 here, as in ScaleUp.
            if (gameObject.transform.localScale.x != 0)
                scaleDownCoroutine = starter.StartCoroutine(Scale_Coroutine(Vector3.zero, () =>
                {
                    // Deactivation waits until the scale has reached zero.
                    if (controlActivation) gameObject.SetActive(false);
                    scaleDownCoroutine = null;
                }));
        }
    }

    public bool ScaleDownReady()
    {
        return gameObject.transform.localScale == Vector3.zero;
    }

    public void ScaleDownFast()
    {
        gameObject.transform.localScale = Vector3.zero;
    }


    private void ScaleDownStop(MonoBehaviour starter)
    {
        if (scaleDownCoroutine != null)
        {
            starter.StopCoroutine(scaleDownCoroutine);
            scaleDownCoroutine = null;
        }
    }

    /// <summary>
    /// Each frame moves the scale toward target by speed times unscaled delta along the straight
    /// line. From zero to one that distance is √3 ≈ 1.73, so at speed 1 a full scale-up takes about
    /// 1.73 s.
    /// </summary>
    private IEnumerator Scale_Coroutine(Vector3 target, UnityAction end_action)
    {
        while (gameObject.transform.localScale != target)
        {
            gameObject.transform.localScale = Vector3.MoveTowards(gameObject.transform.localScale,
                target, speed * Time.unscaledDeltaTime);

            // animation

            yield return new WaitForEndOfFrame();
        }

        // Runs only when the loop completes. A stopped coroutine never gets here, which is why
        // ScaleUpStop and ScaleDownStop clear their fields themselves.
        end_action?.Invoke();
    }
}
