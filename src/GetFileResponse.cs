/*
 * Serializable wrapper so a JSON files array becomes FileData objects.
 */
using UnityEngine;
using System;

[Serializable]
public class GetFileResponse
{
    public FileData[] files;
}
