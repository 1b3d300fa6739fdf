// The ghost files' plain x, y, z vector: a class so that a missing value reads as null,
// interchangeable with Vector3.
using System;
using UnityEngine;

[Serializable]
public class SerializableVector3
{
    public float x;
    public float y;
    public float z;

    public SerializableVector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static implicit operator Vector3(SerializableVector3 value)
    {
        return new Vector3(value.x, value.y, value.z);
    }

    public static implicit operator SerializableVector3(Vector3 value)
    {
        return new SerializableVector3(value.x, value.y, value.z);
    }

    public static SerializableVector3 operator +(SerializableVector3 a, Vector3 b)
    {
        return new SerializableVector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static bool operator ==(SerializableVector3 a, Vector3 b)
    {
        return !ReferenceEquals(a, null) && (Vector3)a == b;
    }

    public static bool operator !=(SerializableVector3 a, Vector3 b)
    {
        return !(a == b);
    }
}
