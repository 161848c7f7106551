/*
 * Reloads the active scene by name when a collider tagged Player enters this object's trigger.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DeadCollider : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
    }
}
