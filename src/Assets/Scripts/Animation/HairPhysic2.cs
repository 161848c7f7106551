/*
 * Simulates hair sway on a set of transform chains, rotating each link toward its rest pose plus
 * an offset from the root's movement. Start makes a hidden, childless copy of each link under the
 * same parent, so the copy keeps the rest orientation while the real link moves. Each LateUpdate
 * measures how far the root moved since the last frame and builds a target rotation per link. It
 * then eases the link from its last rotation toward that target. A fade timer shrinks the
 * movement's influence while the root stays still.
 */
using System.Collections.Generic;
using UnityEngine;

public class HairPhysic2 : MonoBehaviour
{
    public List<Curl> curles = new List<Curl>();

    [Range(0, 1)]
    public float elasticity = 1;
    public float elasticity2 = 1;
    [Min(0.01f)]
    public float antidrag = 1;
    public Vector2 curlRandomFactor = new Vector2(0.7f, 1.2f);

    /// <summary>
    /// Runtime state built in Start, one entry per item in curles, with a HairCurlPart per link in
    /// the same order as the source chain.
    /// </summary>
    private List<AnimatedCurl> animated = new List<AnimatedCurl>();

    private Vector3 rootLastPosition;

    public float fade_timer = 3f;
    /// <summary>
    /// A fade timer of 10 gives the full movement effect; 0 gives none. The timer restarts at 10 on
    /// any root movement.
    /// </summary>
    private float FADE_TIMER_MAX = 10f;

    void Start()
    {
        for (int i = 0; i < curles.Count; i++)
        {
            AnimatedCurl curl = new AnimatedCurl();
            curl.chain = new List<HairCurlPart>();

            for (int j = 0; j < curles[i].chain.Count; j++)
            {
                HairCurlPart part = new HairCurlPart();

                part.transform = curles[i].chain[j];
                part.origParent = part.transform.parent;
                // The copy shares the original parent and so follows it, but physics never rotates
                // it, so its up vector is the rest direction used as the target below.
                part.clone = GameObject.Instantiate(curles[i].chain[j], part.origParent);
                if (part.clone.TryGetComponent(out Renderer renderer)) { renderer.enabled = false; }

                for (int c = 0; c < part.clone.childCount; c++)
                {
                    // Children are removed so the copy does not duplicate nested links or meshes.
                    Destroy(part.clone.GetChild(c).gameObject);
                }

                part.origLocalPosition = part.transform.localPosition;
                part.origLocalEuler = part.transform.localEulerAngles;
                part.origForward = (part.transform.parent.forward - part.transform.forward);
                part.origMatrix = part.transform.localToWorldMatrix;
                part.origLocalRotation = part.transform.localRotation;
                part.originalUp = part.transform.up;

                part.lastUp = part.transform.up;
                part.randomMultiplier = Random.Range(0.5f, 1.7f);

                // Starting two units behind along the root's forward axis makes the first frame's
                // inertia -forward*2 rather than zero.
                part.lastPosition = part.transform.position - transform.forward * 2f;
                part.lastRotation = part.transform.rotation;

                part.localEulerY = part.transform.localEulerAngles.y;

                curl.chain.Add(part);
            }
            curl.randomMultiplier = Random.Range(curlRandomFactor.x, curlRandomFactor.y);

            animated.Add(curl);
        }
        rootLastPosition = transform.position;
        fade_timer = FADE_TIMER_MAX;
    }

    private void LateUpdate()
    {
        HairPhysicsProcess();
    }

    private void HairPhysicsProcess()
    {
        // Previous minus current position, so this points opposite to the root's motion, and the
        // hair trails behind.
        Vector3 moveVector = rootLastPosition - transform.position;
        // Any vertical movement switches the up target fully to the rest copy's up; purely
        // horizontal movement keeps the link's own up.
        float yAxis = (moveVector.y != 0) ? 1 : 0;

        if (rootLastPosition == transform.position)
        {
            // The timer counts down only while the root is still and can end slightly below 0.
            // Quaternion.Lerp clamps t, so a negative value acts as 0.
            if (fade_timer > 0)
            {
                fade_timer -= Time.deltaTime;
            }
        }
        else { fade_timer = FADE_TIMER_MAX; }

        for (int i = 0; i < animated.Count; i++)
        {
            AnimatedCurl curl = animated[i];

            for (int j = 0; j < curl.chain.Count; j++)
            {
                HairCurlPart part = curl.chain[j];

                Quaternion moveRotation = Quaternion.FromToRotation(part.transform.up, Vector3.Lerp(part.transform.up, part.clone.up, yAxis) + moveVector * 0.5f) * part.transform.rotation;
                // Blends from the pure rest rotation toward the movement rotation. The amount is
                // elasticity2*deltaTime scaled by the remaining fade fraction, e.g. 5 of 10
                // seconds left halves it.
                Quaternion targetRotation = Quaternion.Lerp(Quaternion.FromToRotation(part.transform.up, part.clone.up) * part.transform.rotation, moveRotation, elasticity2 * Time.deltaTime * fade_timer / FADE_TIMER_MAX);

                // Links near the chain start respond faster: with 4 links the extra factor is
                // 1+(4-0)/4=2 for the first link and 1+(4-3)/4=1.25 for the last.
                part.transform.rotation = Quaternion.Lerp(part.lastRotation, targetRotation, Time.deltaTime * curl.randomMultiplier * antidrag * (1 + (float)(curl.chain.Count - j) / curl.chain.Count));

                // Passes the local Y angle recorded in Start to ToY on every frame, after the
                // rotation is applied.
                part.transform.localEulerAngles = part.transform.localEulerAngles.ToY(part.localEulerY);


                // Stored after the rotation step; these become the previous-frame values for the
                // next call.
                part.inertia = part.lastPosition - part.transform.position;
                part.lastPosition = part.transform.position;
                part.lastRotation = part.transform.rotation;
                part.lastUp = part.transform.up;
            }
        }

        rootLastPosition = transform.position;
    }
}
