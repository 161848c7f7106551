using System.Collections.Generic;
using UnityEngine;

public class HairPhysic : MonoBehaviour
{
    public List<Curl> curles = new List<Curl>();
    [Range(0.0f, 1.0f)] public float elasticity = 1.0f;
    public float elasticity2 = 1.0f;
    [Min(0.01f)] public float antidrag = 1.0f;
    public Vector2 curlRandomFactor = new Vector2(0.7f, 1.2f);
    
    private List<AnimatedCurl> animated = new List<AnimatedCurl>();
    private Vector3 rootLastPosition;


    public float fade_timer = 3f;
    private float FADE_TIMER_MAX = 10f;


    void Start()
    {
        for (int i = 0; i < curles.Count; i++)
        {
            AnimatedCurl newComp = new AnimatedCurl();
            newComp.chain = new List<HairCurlPart>();

            for (int j = 0; j < curles[i].chain.Count; j++)
            {
                HairCurlPart parts = new HairCurlPart();

                parts.transform = curles[i].chain[j];
                parts.origParent = parts.transform.parent;

                parts.clone = Instantiate(curles[i].chain[j], parts.origParent);
                if (parts.clone.TryGetComponent<Renderer>(out Renderer r))
                {
                    r.enabled = false;
                }
                
                for (int k = 0; k < parts.clone.childCount; k++)
                {
                    Destroy(parts.clone.GetChild(k).gameObject);
                }

                parts.origLocalPosition = parts.transform.localPosition;
                parts.origLocalEuler = parts.transform.localEulerAngles;
                parts.origForward = parts.transform.parent.forward - parts.transform.forward;
                parts.origMatrix = parts.transform.localToWorldMatrix;
                parts.origLocalRotation = parts.transform.localRotation;
                parts.originalUp = parts.transform.up;
                parts.lastUp = parts.transform.up;

                parts.randomMultiplier = Random.Range(0.5f, 1.7f);
                parts.lastPosition = parts.transform.position - transform.forward * 2;
                parts.lastRotation = parts.transform.rotation;

                parts.localEulerY = parts.transform.localEulerAngles.y;

                newComp.chain.Add(parts);
            }

            newComp.curl = curles[i];
            if (newComp.curl.alignMinAngleTransform != null)
            {
                newComp.startAngleToOther = Vector3.Angle(newComp.curl.transform.up, newComp.curl.alignMinAngleTransform.up);
            }
            newComp.randomMultiplier = Random.Range(curlRandomFactor.x, curlRandomFactor.y);
            animated.Add(newComp);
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
        Vector3 bodyVelocity = rootLastPosition - transform.position;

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
                if (Vector3.Angle(curlInfo.curl.alignMinAngleTransform.up, curlInfo.curl.transform.up) < curlInfo.startAngleToOther)
                {
                    curlInfo.curl.transform.rotation = curlInfo.curl.alignMinAngleTransform.rotation;
                }
            }


            for (int i = 0; i < curlInfo.chain.Count; i++)
            {
                HairCurlPart curl = curlInfo.chain[i];

                Quaternion targetRotation;

                targetRotation = Quaternion.FromToRotation(curl.transform.up,
                    Vector3.Lerp(
                        curl.clone.up,
                            Vector3.Lerp(
                                curl.lastPosition - curl.transform.position - bodyVelocity
                                , // Infinity inertia
                                curl.lastUp - bodyVelocity
                                , elasticity)
                        ,
                    elasticity2 * Time.deltaTime * fade_timer / FADE_TIMER_MAX)
                    ) * curl.transform.rotation;

                curl.transform.rotation = Quaternion.Lerp(
                    curl.lastRotation,
                    targetRotation,
                    Time.deltaTime * curlInfo.randomMultiplier * antidrag * (1 + (curlInfo.chain.Count - i) / (float)curlInfo.chain.Count));

                curl.transform.localEulerAngles = curl.transform.localEulerAngles.ToY(curl.localEulerY);

                curl.inertia = curl.lastPosition - curl.transform.position;
                curl.lastPosition = curl.transform.position;
                curl.lastRotation = curl.transform.rotation;
                curl.lastUp = curl.transform.up;
            }
        }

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

[System.Serializable]
public class AnimatedCurl
{
    public List<HairCurlPart> chain;
    public Curl curl;
    public float startAngleToOther = 0f;
    public float randomMultiplier = 1f;
}
