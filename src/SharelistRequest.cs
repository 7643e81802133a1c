using UnityEngine;
using System;

/// <summary>
/// Request body; public field names act as the JSON keys when this is serialized.
/// </summary>
[Serializable]
public class SharelistRequest<T1, T2, T3>
{
    public T1 id;
    public T2 friends;
    public T3 hash_code;

    public SharelistRequest(T1 id, T2 friends, T3 hash_code)
    {
        this.id = id;
        this.friends = friends;
        this.hash_code = hash_code;
    }
}
