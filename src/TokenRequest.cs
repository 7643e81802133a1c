using UnityEngine;
using System;

/// <summary>
/// Request body; public field names act as the JSON keys when this is serialized.
/// </summary>
[Serializable]
public class TokenRequest<T>
{
    public T hash_code;

    public TokenRequest(T hash_code)
    {
        this.hash_code = hash_code;
    }
}
