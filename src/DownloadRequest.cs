using UnityEngine;
using System;

/// <summary>
/// Request body; public field names act as the JSON keys when this is serialized.
/// </summary>
[Serializable]
public class DownloadRequest<T1, T2, T3>
{
    public T1 id;
    public T2 client_id;
    public T3 hash_code;

    public DownloadRequest(T1 id, T2 client_id, T3 hash_code)
    {
        this.id = id;
        this.client_id = client_id;
        this.hash_code = hash_code;
    }
}
