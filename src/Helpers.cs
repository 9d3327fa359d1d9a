using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Shared helpers: table cell parsing, ground-plane (x,z) vector conversions, hierarchy utilities
/// and screen/canvas conversions.
/// </summary>
public static class Helpers
{
    public static readonly Vector2 Vec2Zero = Vector2.zero;
    public static readonly Vector3 Vec3Zero = Vector3.zero;
    public static readonly Vector3 Vec3One = Vector3.one;
    public static readonly Vector3 Vec3Left = Vector3.left;
    public static readonly Vector3 Vec3Right = Vector3.right;
    public static readonly Vector3 Vec3Back = Vector3.back;
    public static readonly Vector3 Vec3Forwards = Vector3.forward;

    #region Tables

    /// <summary>
    /// Parses cell a_col of a table row in the invariant culture. A missing or unreadable cell
    /// gives 0 and false.
    /// </summary>
    public static bool ReadInt(string[] a_row, int a_col, out int a_value)
    {
        a_value = 0;
        if (a_row == null || a_col < 0 || a_col >= a_row.Length || a_row[a_col] == null)
        {
            return false;
        }
        return int.TryParse(a_row[a_col].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out a_value);
    }

    public static bool ReadFloat(string[] a_row, int a_col, out float a_value)
    {
        a_value = 0f;
        if (a_row == null || a_col < 0 || a_col >= a_row.Length || a_row[a_col] == null)
        {
            return false;
        }
        return float.TryParse(a_row[a_col].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out a_value);
    }

    /// <summary>
    /// The comma-separated numbers of cell a_col (e.g. one a charge level), stored from a_firstIndex
    /// on; the entries before it stay 0.
    /// </summary>
    public static float[] ReadFloats(string[] a_row, int a_col, int a_firstIndex = 0)
    {
        string[] values = a_row[a_col].Split(',');
        float[] result = new float[values.Length + a_firstIndex];
        for (int i = 0; i < values.Length; i++)
        {
            ReadFloat(values, i, out result[i + a_firstIndex]);
        }
        return result;
    }

    /// <summary>
    /// Enum member by name, ignoring case (catalogue classes are written in lower case). Throws on
    /// an unknown name.
    /// </summary>
    public static T ParseEnum<T>(string a_value) where T : struct
    {
        return (T)Enum.Parse(typeof(T), a_value.Trim(), true);
    }

    public static bool ArrayContains<T>(T[] a_array, T a_item)
    {
        int index;
        return ArrayContains(a_array, a_item, out index);
    }

    /// <summary>
    /// a_index is the first matching position, or -1.
    /// </summary>
    public static bool ArrayContains<T>(T[] a_array, T a_item, out int a_index)
    {
        a_index = a_array == null ? -1 : Array.IndexOf(a_array, a_item);
        return a_index >= 0;
    }

    #endregion

    #region Vectors

    /// <summary>
    /// World (x,y,z) to ground-plane (x,z).
    /// </summary>
    public static Vector2 Vec3To2(Vector3 a_vector)
    {
        return new Vector2(a_vector.x, a_vector.z);
    }

    /// <summary>
    /// Ground-plane (x,z) to world (x,0,z).
    /// </summary>
    public static Vector3 Vec2To3(Vector2 a_vector)
    {
        return new Vector3(a_vector.x, 0f, a_vector.y);
    }

    public static Vector3 RemoveYComponent(Vector3 a_vector)
    {
        return new Vector3(a_vector.x, 0f, a_vector.z);
    }

    /// <summary>
    /// Projects a world position through the main camera and returns it in the HUD canvas's
    /// centred local units (see VirtualStick.ViewportToCanvas).
    /// </summary>
    public static Vector2 WorldToCanvas(Vector3 a_worldPosition)
    {
        return VirtualStick.ViewportToCanvas(Camera.main.WorldToViewportPoint(a_worldPosition));
    }

    /// <summary>
    /// Everything a ray from the UI camera's near plane, through a screen position, hits.
    /// </summary>
    public static RaycastHit[] CheckForTouchingGameObject(Vector3 a_screenPosition)
    {
        Camera camera = CanvasAccessor.uiCamera;
        Vector3 origin = camera.ScreenToWorldPoint(new Vector3(a_screenPosition.x, a_screenPosition.y, camera.nearClipPlane));
        return Physics.RaycastAll(origin, camera.transform.forward, Mathf.Infinity);
    }

    /// <summary>
    /// Screen rectangle of a RectTransform on a screen-space canvas, allowing for its pivot and
    /// scale.
    /// </summary>
    public static Rect RectTransformToScreenSpace(RectTransform a_transform)
    {
        Vector2 size = new Vector2(a_transform.rect.width * a_transform.lossyScale.x, a_transform.rect.height * a_transform.lossyScale.y);
        Vector3 position = a_transform.position;
        return new Rect(position.x - size.x * a_transform.pivot.x, position.y - size.y * a_transform.pivot.y, size.x, size.y);
    }

    #endregion

    #region Hierarchy

    /// <summary>
    /// Detaches and destroys every child, so the parent is empty at once even though the
    /// destruction itself happens at the end of the frame.
    /// </summary>
    public static void RemoveAllChildren(Transform a_parent)
    {
        for (int i = a_parent.childCount - 1; i >= 0; i--)
        {
            Transform child = a_parent.GetChild(i);
            child.SetParent(null);
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    public static void SetLayerRecursively(GameObject a_object, int a_layer)
    {
        a_object.layer = a_layer;
        Transform t = a_object.transform;
        for (int i = 0; i < t.childCount; i++)
        {
            SetLayerRecursively(t.GetChild(i).gameObject, a_layer);
        }
    }

    /// <summary>
    /// Parents a_child under a_parent with an identity local transform.
    /// </summary>
    public static void ParentAndResetTransform(Transform a_child, Transform a_parent)
    {
        a_child.SetParent(a_parent, false);
        a_child.localPosition = Vector3.zero;
        a_child.localRotation = Quaternion.identity;
        a_child.localScale = Vector3.one;
    }

    /// <summary>
    /// Hierarchy path of a transform, e.g. "Player/Art/Weapon".
    /// </summary>
    public static string GetFullName(Transform a_transform)
    {
        string name = a_transform.name;
        for (Transform t = a_transform.parent; t != null; t = t.parent)
        {
            name = t.name + "/" + name;
        }
        return name;
    }

    #endregion
}
