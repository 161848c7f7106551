/*
 * Added by Pooler.Pool to each pooled instance. Tracks whether the instance is free and puts it
 * back on its pool's free list whenever it is disabled. Holds one pending timed action that
 * Pooler's coroutine advances through CheckTimer; the Off and On methods arm it to disable, to
 * stop particles and then disable, or to enable.
 */
using UnityEngine;

public class PoolingObject : MonoBehaviour
{
    [HideInInspector] public bool free = false;
    [HideInInspector] public Transform poolParent;

    private float timer = 0f;
    /// <summary>
    /// A timed action returns true when finished; false means it armed a follow-up and must stay
    /// set.
    /// </summary>
    private delegate bool ResetTimerAction();
    private ResetTimerAction timerAction;

    public Pooler.Pool MyPool;

    private bool dontAddToFreed = false;

    /// <summary>
    /// MUST BE USED ONLY AFTER object getting 
    /// </summary>

    public void DisableNoFree()
    {
        // Makes the next OnDisable skip FreedObject, so the instance stays out of the free list.
        dontAddToFreed = true;
        gameObject.SetActive(false);
        // Runs after SetActive, whose OnDisable has just set free to true.
        free = false;
    }
    private void Awake()
    {
        
    }

    /// <summary>
    /// Runs on every deactivation, including FastDisable and destruction, marking the instance free
    /// and stopping its coroutines.
    /// </summary>
    private void OnDisable()
    {
        free = true;
        StopAllCoroutines();

        if (!dontAddToFreed)
        {
            // MyPool stays null until the pool assigns it right after AddComponent.
            if (MyPool != null) MyPool.FreedObject.Add(this);
        }
        else
        {
            dontAddToFreed = false;
        }
    }

    public void CheckTimer(float deltaTime)
    {
        // уменьшать таймер и каждый раз вызывать таймер экшн
        if (timerAction != null)
        {
            timer -= deltaTime;

            // Example: OffByTimerEffect(2) with 0.3 s ticks reaches -0.1 on the 7th tick. The
            // particles stop and the action returns false, arming 0.5 s; that falls to 0.2 and
            // then -0.1, when FastDisable returns true and the action clears.
            if (timer <= 0 && timerAction.Invoke()) timerAction = null;
        }
    }

    public void OffByTimer(float time = 0)
    {
        // Exactly zero disables at once. A negative time is armed and fires on the next tick.
        if (time == 0)
        {
            FastDisable();
            return;
        }

        // Arming overwrites any pending action, so only the latest request runs.
        timer = time;
        timerAction = new ResetTimerAction(FastDisable);
    }

    private bool OffByTimerEffect_Action()
    {
        if (gameObject.TryGetComponent<ParticleSystem>(out ParticleSystem part))
        {
            part.Stop();
        }

        timer = 0.5f;
        timerAction = new ResetTimerAction(FastDisable);

        return false;
    }

    private bool FastDisable()
    {
        gameObject.SetActive(false);
        // Reparents under the pool container after deactivation, keeping the world position.
        gameObject.transform.SetParent(poolParent);
        return true;
    }

    public void OffByTimerEffect(float time = 0)
    {
        if (time == 0)
        {
            FastDisable();
            return;
        }

        timer = time;
        timerAction = new ResetTimerAction(OffByTimerEffect_Action);
    }

    /// <summary>
    /// Zero enables at once; otherwise On_Action enables the object once the timer runs out.
    /// </summary>
    public void OnByTimer(float time = 0)
    {
        if (time == 0)
        {
            gameObject.SetActive(true);
            return;
        }

        timer = time;
        timerAction = new ResetTimerAction(On_Action);
    }

    private bool On_Action()
    {
        gameObject.SetActive(true);
        return true;
    }

}
