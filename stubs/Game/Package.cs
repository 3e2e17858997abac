// Stand-in for the game's network package (ZPackage): values written in order and read back in the same order.
using System.Collections.Generic;
using UnityEngine;

public class ZPackage
{
    readonly List<object> m_values = new();
    int m_read;

    public void Write(string data) => m_values.Add(data);
    public void Write(bool data) => m_values.Add(data);
    public void Write(float data) => m_values.Add(data);
    public void Write(Vector3 data) => m_values.Add(data);

    public string ReadString() => (string)m_values[m_read++];
    public bool ReadBool() => (bool)m_values[m_read++];
    public float ReadSingle() => (float)m_values[m_read++];
    public Vector3 ReadVector3() => (Vector3)m_values[m_read++];
}
