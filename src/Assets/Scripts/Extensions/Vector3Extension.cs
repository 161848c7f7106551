/*
 * Extension methods that rotate a Vector3 about one coordinate axis, keeping that axis's component
 * and mixing the other two with the cosine and sine of the angle. Each _Deg method multiplies by
 * Mathf.Deg2Rad and uses the same formula as its _Rad twin, so each pair must change together. ToY
 * only replaces the height.
 */
using UnityEngine;


public static class Vector3Extension {
//rotate from y axis
    public static Vector3 RotateFromY_Deg (this Vector3 vector, float angle)
        {
            // Example: (1,0,0) at 90 degrees gives x = 1·cos − 0 ≈ 0 and z = 0 + 1·sin = 1, so
            // (0,0,1); the cosine of the converted angle is not exactly zero, which leaves a tiny
            // float residue.
            return new Vector3()
            {
                x = vector.x * Mathf.Cos(angle * Mathf.Deg2Rad) - vector.z * Mathf.Sin(angle * Mathf.Deg2Rad),
                y = vector.y,
                z = vector.z * Mathf.Cos(angle * Mathf.Deg2Rad) + vector.x * Mathf.Sin(angle * Mathf.Deg2Rad)
            };
        }

    public static Vector3 RotateFromY_Rad (this Vector3 vector, float angle_rad)
        {
            return new Vector3()
            {
                x = vector.x * Mathf.Cos(angle_rad) - vector.z * Mathf.Sin(angle_rad),
                y = vector.y,
                z = vector.z * Mathf.Cos(angle_rad) + vector.x * Mathf.Sin(angle_rad)
            };
        }

//rotate from x axis
        public static Vector3 RotateFromX_Deg (this Vector3 vector, float angle)
        {
            // The signs here are reversed from the Y and Z formulas: (0,1,0) at 90 degrees gives y
            // ≈ 0 and z = 0 − 1 = −1, so (0,0,−1).
            return new Vector3()
            {
                x = vector.x,
                y = vector.y * Mathf.Cos(angle * Mathf.Deg2Rad) + vector.z * Mathf.Sin(angle * Mathf.Deg2Rad),
                z = vector.z * Mathf.Cos(angle * Mathf.Deg2Rad) - vector.y * Mathf.Sin(angle * Mathf.Deg2Rad)
            };
        }

    public static Vector3 RotateFromX_Rad (this Vector3 vector, float angle_rad)
        {
            return new Vector3()
            {
                x = vector.x,
                y = vector.y * Mathf.Cos(angle_rad) + vector.z * Mathf.Sin(angle_rad),
                z = vector.z * Mathf.Cos(angle_rad) - vector.y * Mathf.Sin(angle_rad)
            };
        }

//rotate from z axis
        public static Vector3 RotateFromZ_Deg (this Vector3 vector, float angle)
        {
            // (1,0,0) at 90 degrees becomes about (0,1,0), and z passes through unchanged.
            return new Vector3()
            {
                x = vector.x * Mathf.Cos(angle * Mathf.Deg2Rad) - vector.y * Mathf.Sin(angle * Mathf.Deg2Rad),
                y = vector.y * Mathf.Cos(angle * Mathf.Deg2Rad) + vector.x * Mathf.Sin(angle * Mathf.Deg2Rad),
                z = vector.z
            };
        }

    public static Vector3 RotateFromZ_Rad (this Vector3 vector, float angle_rad)
        {
            return new Vector3()
            {
                x = vector.x * Mathf.Cos(angle_rad) - vector.y * Mathf.Sin(angle_rad),
                y = vector.y * Mathf.Cos(angle_rad) + vector.x * Mathf.Sin(angle_rad),
                z = vector.z
            };
        }

    /// <summary>
    /// Returns a new vector with only y replaced, so (2,5,3).ToY(0) gives (2,0,3).
    /// </summary>
    public static Vector3 ToY(this Vector3 vector, float y)
        {
            return new Vector3(vector.x, y, vector.z);
        }

}
