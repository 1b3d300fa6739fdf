/*
 * Independent extension methods for vector angles and rotations, float truncation, UI and texture
 * colours, transform position components, layers, list rotation and particle looping. All angles
 * are in radians.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class Extensions
{
	/// <summary>
	/// Returns the angle between the vector and the horizontal XZ plane, negated so that upward
	/// vectors give a negative pitch. For example, (0,1,1) gives about -0.785.
	/// </summary>
	public static float GetPitch(this Vector3 v)
	{
		float vlat = Mathf.Sqrt((v.x * v.x) + (v.z * v.z));
		return -Mathf.Atan2(v.y, vlat);
	}
 
	/// <summary>
	/// Angle around Y, measured from +Z toward +X; (1,0,0) gives π/2.
	/// </summary>
	public static float GetYaw(this Vector3 v)
	{
		return Mathf.Atan2(v.x, v.z);
	}
 
	public static void RotateX(this ref Vector3 v, float angle)
	{
		float sin = Mathf.Sin(angle);
		float cos = Mathf.Cos(angle);
		float ty = v.y;
		float tz = v.z;
		v.y = (cos * ty) - (sin * tz);
		v.z = (cos * tz) + (sin * ty);
	}
 
	/// <summary>
	/// Rotates in place by a radian angle. (0,0,1) with angle π/2 becomes about (1,0,0), which
	/// matches the GetYaw direction.
	/// </summary>
	public static void RotateY(this ref Vector3 v, float angle)
	{
		float sin = Mathf.Sin(angle);
		float cos = Mathf.Cos(angle);
		float tx = v.x;
		float tz = v.z;
		v.x = (cos * tx) + (sin * tz);
		v.z = (cos * tz) - (sin * tx);
	}
 
	public static void RotateZ(this ref Vector3 v, float angle)
	{
		float sin = Mathf.Sin(angle);
		float cos = Mathf.Cos(angle);
		float tx = v.x;
		float ty = v.y;
		v.x = (cos * tx) - (sin * ty);
		v.y = (cos * ty) + (sin * tx);
	}

	/// <summary>
	/// Floors instead of rounding toward zero, so negative values move down: -1.234 with 2 digits
	/// gives floor(-123.4)/100 = -1.24.
	/// </summary>
	public static float Truncate( this float value, int digits )
	{
		float mult = Mathf.Pow(10.0f, (float)digits);
		return Mathf.Floor(value * mult) / mult;
	}

    public static void SetAlpha( this Image img, float alpha )
	{
		img.color = new Color( img.color.r, img.color.g, img.color.b, alpha );
	}

	/// <summary>
	/// Overwrites every pixel, then uploads the result with Apply. GetPixels32 requires a readable
	/// texture.
	/// </summary>
	public static void SetColor (this Texture2D tex2, Color32 color)
	{
		Color32[] colors = tex2.GetPixels32();

		for (int i = 0; i < colors.Length; i++)
		{
			colors[i] = color;
		}
		tex2.SetPixels32(colors);
		tex2.Apply();
	}

	/// <summary>
	/// Example: layer 8 gives bit 256, which is true for any mask with that bit set.
	/// </summary>
	public static bool IsInLayerMask(this GameObject g,int layerMask) {
		// Convert the object's layer to a bitfield for comparison
		int objLayerMask = (1 << g.layer);
		if ((layerMask & objLayerMask) != 0)  // Extra round brackets required!
			return true;
		else
			return false;
	}

	public static void SetPositionX (this Transform t, float newX)
	{
		t.position = new Vector3 (newX, t.position.y, t.position.z);
	}

	public static void SetPositionY (this Transform t, float newY)
	{
		t.position = new Vector3 (t.position.x, newY, t.position.z);
	}

	public static void SetPositionZ (this Transform t, float newZ)
	{
		t.position = new Vector3 (t.position.x, t.position.y, newZ);
	}

	public static float GetPositionX (this Transform t)
	{
		return t.position.x;
	}

	public static float GetPositionY (this Transform t)
	{
		return t.position.y;
	}

	public static float GetPositionZ (this Transform t)
	{
		return t.position.z;
	}

    public static void DestroyJoint(this FixedJoint j) =>  Object.Destroy(j);

    /// <summary>
    /// Passing true makes GetComponentsInChildren return inactive children as well as the parent's
    /// own Transform.
    /// </summary>
    public static void SetLayer(this GameObject parent, int layer, bool includeChildren = false)
    {
        parent.layer = layer;
        if (includeChildren)
        {
            foreach (Transform trans in parent.transform.GetComponentsInChildren<Transform>(true))
            {
                trans.gameObject.layer = layer;
            }
        }
    }

    public static float Lerp(this Vector2 v2, float t)
    {
        return Mathf.Lerp(v2.x, v2.y, t);
    }

    public static float InverseLerp(this Vector2 v2, float value)
    {
        return Mathf.InverseLerp(v2.x, v2.y, value);
    }

    /// <summary>
    /// Returns the same list untouched when shiftBy is at least Count, and a new list otherwise;
    /// [a,b,c,d] shifted by 1 gives [b,c,d,a]. A negative shiftBy makes GetRange throw.
    /// </summary>
    public static List<T> ShiftLeft<T>(this List<T> list, int shiftBy)
    {
        if (list.Count <= shiftBy)
        {
            return list;
        }
        
        List<T> retList = list.GetRange(shiftBy, list.Count - shiftBy);
        retList.AddRange(list.GetRange(0, shiftBy));

        return retList;
    }

    /// <summary>
    /// [a,b,c,d] shifted right by 1 gives [d,a,b,c], with the same early return as ShiftLeft.
    /// </summary>
    public static List<T> ShiftRight<T>(this List<T> list, int shiftBy)
    {
        if (list.Count <= shiftBy)
        {
            return list;
        }
        
        List<T> retList = list.GetRange(list.Count - shiftBy, shiftBy);
        retList.AddRange(list.GetRange(0, list.Count - shiftBy));

        return retList;
    }

    public static void SetLoop(this ParticleSystem p, bool state)
    {
        var main = p.main;
        main.loop = state;
    }

    public static bool EqualsIgnoreCase(this string s, string other) => string.Equals(s, other, System.StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Replaces the saturation with amount clamped to 0..1 instead of scaling it. Hue and value are
    /// kept, but the input's alpha is not carried over.
    /// </summary>
    public static Color Saturation(this Color col, float amount) {
        float hue, saturation, value;
        Color.RGBToHSV(col, out hue, out saturation, out value);
        saturation = Mathf.Clamp01(amount);
        return Color.HSVToRGB(hue, saturation, value);
    }
    public static Color Alpha(this Color col, float alpha) {
        Color result = col;
        result.a = alpha;
        return result;
    }
}
