using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Joining the parts in list order gives the full base64 text.
/// </summary>
[Serializable]
public class DownloadResponse
{ 
    // Just contain parts (each single text array element) of base64 encoded file
    public List<string> parts;
}
