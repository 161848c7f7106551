using UnityEngine;

public class UI_MiniNavigator : MonoBehaviour
{
    [SerializeField] Transform leftBottomCorner, rightTopCorner;

    /// <summary>
    ///     Position on the map as x and z fractions (0 to 1) of the area between the corners
    /// </summary>
    public Vector2 PercentCoords(Vector3 worldPosition)
    {
        var min = leftBottomCorner.position;
        var max = rightTopCorner.position;

        return new Vector2(Mathf.InverseLerp(min.x, max.x, worldPosition.x), Mathf.InverseLerp(min.z, max.z, worldPosition.z));
    }
}
