using UnityEngine;
using System;

/// <summary>
/// Request body; public field names act as the JSON keys when this is serialized.
/// </summary>
[Serializable]
public class UploadRequest<T1, T2, T3, T4, T5>
{
    public T1 name;
    public T2 size;
    public T3 parts;
    public T4 client_id;
    public T5 hash_code;

    public UploadRequest(T1 name, T2 size, T3 parts, T4 client_id, T5 hash_code)
    {
        this.name = name;
        this.size = size;
        this.parts = parts;
        this.client_id = client_id;
        this.hash_code = hash_code;
    }
}
