using UnityEngine;

/// <summary>
/// Extensions for Transforms
/// </summary>
public static class ExtensionTransform {
	/// <summary>
	/// Sets the transforms x y position with the current transforms z position.
	/// </summary>
	/// <param name="trans">Trans.</param>
	/// <param name="position">Position.</param>
    public static void SetWithCurrentZ(this Transform trans, Vector3 position)
    {
        // Works in local space. X and y come from position, z stays the transform's own, so
        // position.z is ignored.
        Vector3 pos = new Vector3(position.x, position.y, trans.localPosition.z);
        trans.localPosition = pos;
    }

	/// <summary>
	/// Sets the current transforms x position.
	/// </summary>
	/// <param name="trans">Trans.</param>
	/// <param name="x">The x coordinate.</param>
    public static void SetX(this Transform trans, float x)
    {
        // Vector3 is a struct, so the whole local position is rebuilt and assigned back. Only x
        // changes.
        Vector3 pos = new Vector3(x, trans.localPosition.y, trans.localPosition.z);
        trans.localPosition = pos;
    }

    /// <summary>
    /// Sets the current transforms y position.
    /// </summary>
    /// <param name="trans">Trans.</param>
    /// <param name="y">The y coordinate.</param>
    public static void SetY(this Transform trans, float y)
    {
        // Keeps local x and z. Only y changes.
        Vector3 pos = new Vector3(trans.localPosition.x, y, trans.localPosition.z);
        trans.localPosition = pos;
    }

    /// <summary>
    /// Sets the current transforms z position.
    /// </summary>
    /// <param name="trans">Trans.</param>
    /// <param name="z">The z coordinate.</param>
    public static void SetZ(this Transform trans, float z)
    {
        // Keeps local x and y. Only z changes.
        Vector3 pos = new Vector3(trans.localPosition.x, trans.localPosition.y, z);
        trans.localPosition = pos;
    }
}
