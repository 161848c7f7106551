/*
 * Moves hair strands procedurally after animation. Start builds one AnimatedCurl per Curl, with a
 * HairCurlPart for each bone holding the bone, an invisible childless clone under the same parent,
 * and its last pose. Each LateUpdate, HairPhysicsProcess rotates every bone toward a blend of its
 * rest direction and a trailing direction taken from the root's and the bone's own movement, then
 * smooths the turn against last frame's rotation. The trailing influence fades out while the root
 * stays still.
 */
using System.Collections.Generic;
using UnityEngine;

public class HairPhysic : MonoBehaviour
{
    public List<Curl> curles = new List<Curl>();
    /// <summary>
    /// Blends the two trailing vectors: 0 uses the bone's previous up axis, 1 uses its positional
    /// trail.
    /// </summary>
    [Range(0.0f, 1.0f)] public float elasticity = 1.0f;
    /// <summary>
    /// Rate at which the target leaves the rest direction for the trailing direction, scaled by
    /// frame time.
    /// </summary>
    public float elasticity2 = 1.0f;
    /// <summary>
    /// Scales how fast each bone's rotation catches up with its target.
    /// </summary>
    [Min(0.01f)] public float antidrag = 1.0f;
    /// <summary>
    /// Range for each strand's random speed multiplier.
    /// </summary>
    public Vector2 curlRandomFactor = new Vector2(0.7f, 1.2f);
    
    private List<AnimatedCurl> animated = new List<AnimatedCurl>();
    private Vector3 rootLastPosition;


    /// <summary>
    /// Counts down while the root is still and resets when it moves. Start overwrites the inspector
    /// value with FADE_TIMER_MAX.
    /// </summary>
    public float fade_timer = 3f;
    private float FADE_TIMER_MAX = 10f;


    void Start()
    {
        for (int i = 0; i < curles.Count; i++)
        {
            AnimatedCurl newCurl = new AnimatedCurl();
            newCurl.chain = new List<HairCurlPart>();

            for (int j = 0; j < curles[i].chain.Count; j++)
            {
                HairCurlPart part = new HairCurlPart();

                part.transform = curles[i].chain[j];
                part.origParent = part.transform.parent;

                // The clone stays under the bone's parent with the bone's starting local pose, so
                // its up axis gives the rest direction relative to that parent.
                part.clone = Instantiate(curles[i].chain[j], part.origParent);
                if (part.clone.TryGetComponent<Renderer>(out Renderer r))
                {
                    r.enabled = false;
                }
                
                // Destroy is deferred until the end of the frame, so child indices stay valid
                // while this loop runs.
                for (int k = 0; k < part.clone.childCount; k++)
                {
                    Destroy(part.clone.GetChild(k).gameObject);
                }

                part.origLocalPosition = part.transform.localPosition;
                part.origLocalEuler = part.transform.localEulerAngles;
                part.origForward = part.transform.parent.forward - part.transform.forward;
                part.origMatrix = part.transform.localToWorldMatrix;
                part.origLocalRotation = part.transform.localRotation;
                part.originalUp = part.transform.up;
                part.lastUp = part.transform.up;

                part.randomMultiplier = Random.Range(0.5f, 1.7f);
                // Makes the first frame's trailing vector point two units along the root's
                // backward direction.
                part.lastPosition = part.transform.position - transform.forward * 2;
                part.lastRotation = part.transform.rotation;

                part.localEulerY = part.transform.localEulerAngles.y;

                newCurl.chain.Add(part);
            }

            newCurl.curl = curles[i];
            if (newCurl.curl.alignMinAngleTransform != null)
            {
                // Angle between the strand's up axis and the reference's up axis at start.
                newCurl.startAngleToOther = Vector3.Angle(newCurl.curl.transform.up, newCurl.curl.alignMinAngleTransform.up);
            }
            // Drawn once per strand and used in the smoothing step.
            newCurl.randomMultiplier = Random.Range(curlRandomFactor.x, curlRandomFactor.y);
            animated.Add(newCurl);
        }

        rootLastPosition = transform.position;
        fade_timer = FADE_TIMER_MAX;
    }


    // Update is called once per frame
    void LateUpdate()
    {
        HairPhysicsProcess();
    }

    private void HairPhysicsProcess()
    {
        // The root's displacement since last frame, pointing from the new position back to the old
        // one; moving 0.1 forward gives 0.1 backward.
        Vector3 bodyVelocity = rootLastPosition - transform.position;

        // Any root movement restores the full timer. After ten still seconds the fade fraction
        // reaches 0, and Vector3.Lerp clamps its factor, so the target becomes the clone's rest
        // direction alone.
        if (rootLastPosition == transform.position)
        {
            if (fade_timer > 0) fade_timer -= Time.deltaTime;
        }
        else
        {
            fade_timer = FADE_TIMER_MAX;
        }

        for (int j = 0; j < animated.Count; j++)
        {
            AnimatedCurl curlInfo = animated[j];

            if (curlInfo.curl.alignMinAngleTransform != null)
            {
                // If the strand's up axis is now closer to the reference's up than at start, the
                // strand takes the reference's rotation outright.
                if (Vector3.Angle(curlInfo.curl.alignMinAngleTransform.up, curlInfo.curl.transform.up) < curlInfo.startAngleToOther)
                {
                    curlInfo.curl.transform.rotation = curlInfo.curl.alignMinAngleTransform.rotation;
                }
            }


            for (int i = 0; i < curlInfo.chain.Count; i++)
            {
                HairCurlPart part = curlInfo.chain[i];

                Quaternion targetRotation;

                // FromToRotation turns the bone's up axis toward a blended direction, on top of
                // its current rotation. The inner Lerp mixes the bone's positional trail with its
                // previous up axis, both minus the root motion. The outer Lerp moves from the
                // clone's rest up toward that mix by elasticity2 × deltaTime × fade fraction.
                targetRotation = Quaternion.FromToRotation(part.transform.up,
                    Vector3.Lerp(
                        part.clone.up,
                            Vector3.Lerp(
                                part.lastPosition - part.transform.position - bodyVelocity
                                , // Infinity inertia
                                part.lastUp - bodyVelocity
                                , elasticity)
                        ,
                    elasticity2 * Time.deltaTime * fade_timer / FADE_TIMER_MAX)
                    ) * part.transform.rotation;

                // Smoothing is faster for parts earlier in the chain. Example: with 4 parts the
                // extra factor is 2, 1.75, 1.5 and 1.25, times deltaTime, the strand multiplier
                // and antidrag.
                part.transform.rotation = Quaternion.Lerp(
                    part.lastRotation,
                    targetRotation,
                    Time.deltaTime * curlInfo.randomMultiplier * antidrag * (1 + (curlInfo.chain.Count - i) / (float)curlInfo.chain.Count));

                part.transform.localEulerAngles = part.transform.localEulerAngles.ToY(part.localEulerY);

                part.inertia = part.lastPosition - part.transform.position;
                // Recorded after this frame's rotation, so the next frame's trail vectors start
                // from the final pose.
                part.lastPosition = part.transform.position;
                part.lastRotation = part.transform.rotation;
                part.lastUp = part.transform.up;
            }
        }

        // Stored last, so next frame's displacement and stillness check compare against this
        // frame.
        rootLastPosition = transform.position;
    }
}

[System.Serializable]
public class HairCurl
{
    public List<Transform> chain = new List<Transform>();
}

[System.Serializable]
public class HairCurlPart
{
    public Transform transform;
    public Transform origParent;
    /// <summary>
    /// Invisible copy whose up axis is the rest direction the bone is pulled back toward.
    /// </summary>
    public Transform clone;
    public Vector3 origLocalPosition;
    public Vector3 origLocalEuler;
    public Vector3 origForward;
    public Matrix4x4 origMatrix;
    public Vector3 lastPosition;
    public Quaternion lastRotation;
    public Vector3 lastVectorInertia;
    public Vector3 originalUp;
    public Quaternion origLocalRotation;
    public Vector3 inertia;
    public Vector3 lastUp;
    public float localEulerY;
    public float randomMultiplier = 1f;
}

/// <summary>
/// Runtime pairing of a Curl with its per-bone records and per-strand values.
/// </summary>
[System.Serializable]
public class AnimatedCurl
{
    public List<HairCurlPart> chain;
    public Curl curl;
    /// <summary>
    /// Stays 0 when the strand has no reference transform.
    /// </summary>
    public float startAngleToOther = 0f;
    public float randomMultiplier = 1f;
}
