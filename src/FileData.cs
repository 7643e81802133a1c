/*
 * Serializable file entry record; size is kept as a string.
 */
using UnityEngine;
using System;

[Serializable]
public class FileData
{
    public string id;
    public string name;
    public string size;
    public string owner;
    public string[] friends;
}
