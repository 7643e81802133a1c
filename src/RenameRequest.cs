using UnityEngine;
using System;

/// <summary>
/// Request body; public field names act as the JSON keys when this is serialized.
/// </summary>
[Serializable]
public class RenameRequest<T1, T2, T3>
{
    public T1 id;
    public T2 new_name;
    public T3 hash_code;

    public RenameRequest(T1 id, T2 new_name, T3 hash_code)
    {
        this.id = id;
        this.new_name = new_name;
        this.hash_code = hash_code;
    }
}
