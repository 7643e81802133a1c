using UnityEngine;
using System;

/// <summary>
/// Request body; public field names act as the JSON keys when this is serialized.
/// </summary>
[Serializable]
public class CheckRequest<T>
{
    public T username;

    public CheckRequest(T username)
    {
        this.username = username;
    }
}
