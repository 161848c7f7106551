/*
 * Switches a character between animated and physics-driven states. AutoSetup, run from the context
 * menu, fills bonesRB and the matching bonesColliders array from child rigidbodies, treating this
 * object's own rigidbody and collider as the main ones. ActivateRagdoll turns the animator off and
 * the bones dynamic, optionally pushing the head, and DeactivateRagdoll turns the animator back on
 * and the bones kinematic. RemoveRagdoll strips joints, colliders and rigidbodies from the bones.
 */
using UnityEngine;

public class RagdollController : MonoBehaviour
{
    public Animator animator;
    public int ragdollLayer;

    public Rigidbody mainRB;
    public Rigidbody headRB;
    public Rigidbody[] bonesRB;

    /// <summary>
    /// Written to each bone's linearDamping only by AutoSetup.
    /// </summary>
    public float drag = 0.02f;
    /// <summary>
    /// When true, activation disables the main collider and makes the main rigidbody kinematic, so
    /// only the bones simulate.
    /// </summary>
    public bool sleepMain = true;

    [ContextMenu("Deactivate")]
    public void DeactivateRagdoll()
    {
        // Re-enables the main collider whatever sleepMain is. It does not change the main
        // rigidbody's kinematic flag or the bones' layer.
        animator.enabled = true;


        mainCollider.enabled = true;
        for (int i = 0; i < bonesRB.Length; i++)
        {
            bonesRB[i].isKinematic = true;
        }

        for (int i = 0; i < bonesColliders.Length; i++)
        {
            if (bonesColliders[i] != null) { bonesColliders[i].enabled = false; }
        }

    }
    [ContextMenu("Activate")]
    public void ActivateRagdoll()
    {
        // Gives the context menu a parameterless entry point; it applies no push.
        ActivateRagdoll(false);
    }

    /// <summary>
    /// Activating Ragdoll
    /// </summary>
    /// <param name="addForce"> push the head when activating</param>
    public void ActivateRagdoll(bool addForce = false)
    {
        animator.enabled = false;

        if (sleepMain)
        {
            mainCollider.enabled = false;
            mainRB.isKinematic = true;
        }




        for (int i = 0; i < bonesRB.Length; i++)
        {
            bonesRB[i].isKinematic = false;
            // Puts each bone on ragdollLayer, as AutoSetup also does.
            bonesRB[i].gameObject.layer =  ragdollLayer;
        }
        

        for (int i = 0; i < bonesColliders.Length; i++)
        {
            // Slots can be null where a bone had no collider.
            if (bonesColliders[i] != null) { bonesColliders[i].enabled = true; }
        }

        if(addForce && headRB != null)
        {
            // Each push is 50 times the head's mass, so the acceleration it gives is the same for
            // any head mass. The first push points along the forward-down diagonal and the second
            // along the head's right axis.
            headRB.AddForce((transform.forward + Vector3.down).normalized * headRB.mass*50);
            headRB.AddRelativeForce((headRB.transform.right).normalized * headRB.mass * 50);
        }

    }

    [ContextMenu("AutoSetup")]
    public void AutoSetup()
    {
        Rigidbody[] bones;
        if(animator != null)
            bones = animator.gameObject.GetComponentsInChildren<Rigidbody>();
        else
            bones = GetComponentsInChildren<Rigidbody>();

        int count = 0; // need for remove main rb and collider match bonesRB and bonesCollider

        // Sized for every rigidbody found and trimmed to count at the end. Example: 15
        // rigidbodies, one of them on this object, leave 14 bones.
        bonesRB = new Rigidbody[bones.Length];
        bonesColliders= new Collider[bones.Length];
        for (int i = 0; i < bones.Length; i++)
        {
            // GetComponentsInChildren includes the object it searches from; only a rigidbody on
            // this very object becomes mainRB, and it stays out of the bone arrays.
            if (bones[i].gameObject == this.gameObject)
            {
                mainRB = bones[i];
                if (mainRB.TryGetComponent<Collider>(out Collider coll)) mainCollider = coll;
                continue;
            }

           
            // Indexing by count rather than i keeps each collider in the same slot as its
            // rigidbody once the main body is skipped. A bone without a collider leaves a null
            // slot.
            if (bones[i].TryGetComponent<Collider>(out Collider col))
            {
                bonesColliders[count] = col;
            }

            bonesRB[count] = bones[i];
            count++;
            bones[i].gameObject.layer = ragdollLayer;
            bones[i].linearDamping = drag;
        }

        System.Array.Resize(ref bonesRB, count);
        System.Array.Resize(ref bonesColliders, count);
    }

    [ContextMenu("Remove Ragdoll")]
    public void RemoveRagdoll()
    {
        // Runs DestroyImmediate for each bone, removing the first Joint, then the first Collider,
        // then the Rigidbody. The joint goes first because a Joint requires a Rigidbody on its
        // object.
        for (int i = 0; i < bonesRB.Length; i++)
        {
            GameObject bone = bonesRB[i].gameObject;

            if (bone.TryGetComponent<Joint>(out Joint joint))
            {
                DestroyImmediate(joint);
            }

            if (bone.TryGetComponent<Collider>(out Collider collider))
            {
                DestroyImmediate(collider);
            }

            DestroyImmediate(bonesRB[i]);
        }

        // Only bonesRB is cleared; bonesColliders, mainRB and mainCollider keep their references.
        bonesRB = null;
    }

    public Collider mainCollider ;
    public Collider[] bonesColliders ;
}
