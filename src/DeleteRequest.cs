using UnityEngine;
using System;

/// <summary>
/// Request body; public field names act as the JSON keys when this is serialized.
/// </summary>
[Serializable]
public class DeleteRequest<T1, T2>
{
    public T1 id;
    public T2 hash_code;

    public DeleteRequest(T1 id, T2 hash_code)
    {
        this.id = id;
        this.hash_code = hash_code;
    }
}
