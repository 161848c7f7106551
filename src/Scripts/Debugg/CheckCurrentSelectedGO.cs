using UnityEngine;
using UnityEngine.EventSystems;

public class CheckCurrentSelectedGO : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        if(Input.anyKeyDown)
        {
            // Logs the selected UI object on each key press, blank when none.
            Debug.LogError("test : " + EventSystem.current.currentSelectedGameObject);
        }
    }
}
