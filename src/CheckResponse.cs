/*
 * Serializable holder for a JSON object carrying a single exists flag.
 */
using UnityEngine;
using System;
//{ "exists": true }
[Serializable]
public class CheckResponse
{
    public bool exists;
}
