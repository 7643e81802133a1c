/*
 * Fetches an account by hash code and the client's friend list from a web API as Unity coroutines.
 * Each passes the raw response text to its callback, or null on a connection or protocol error.
 * The static fields hold the signed-in account and its friends' names, which GetFriends and
 * GetUserStatus read. So clientAccount must be set before either runs, and clientFriends before
 * GetUserStatus.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class AccountData
{
    public Account data;
}

[Serializable]
public class Account
{
    public string username;
    public string hash_code;
}

[Serializable]
public class FriendsData
{
    public string[] data;
}

public static class AccountManager
{
    /// <summary>
    /// Resolved once, when the class is first used, under the user's profile folder; the segments
    /// are joined with backslashes.
    /// </summary>
    public static readonly string HashCodeFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), @"AppData\LocalLow\ZendeRen\Account\hash_code.touchepas");
    public static string ApiBaseUrl = "https://fileshare.example/api";
    public static Account clientAccount;
    public static string[] clientFriends;

    /// <summary>
    /// The hash code travels both in the URL path and as a JSON body of the form {"hash_code":
    /// value}; the method must be run with StartCoroutine.
    /// </summary>
    public static IEnumerator GetAccount(string hashCode, System.Action<string> onResult)
    {
        var request = new { hash_code = hashCode };
        string serializedValue = JsonConvert.SerializeObject(request);
        byte[] bodyRaw = Encoding.UTF8.GetBytes(serializedValue);

        using (UnityWebRequest webRequest = new UnityWebRequest(ApiBaseUrl + "/Accounts/get/" + hashCode, "GET"))
        {
            webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.SetRequestHeader("Content-Type", "application/json");

            // Timeout is in seconds; a request that takes longer is aborted and reported as an
            // error, so the callback receives null.
            webRequest.timeout = 5;

            yield return webRequest.SendWebRequest();

            // Only these two results count as failures; any other result takes the else branch and
            // passes on whatever text was downloaded.
            if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log("Error retrieving account: " + webRequest.error);
                onResult.Invoke(null);
            }
            else
            {
                string responseText = webRequest.downloadHandler.text;
                onResult.Invoke(responseText);
            }
        }
    }

    public static IEnumerator GetFriends(System.Action<string> onResult)
    {
        // clientAccount.username is read when the coroutine starts, so a null clientAccount throws
        // here.
        using (UnityWebRequest webRequest = new UnityWebRequest(ApiBaseUrl + "/Friends/get/" + clientAccount.username, "GET"))
        {
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            webRequest.SetRequestHeader("Content-Type", "application/json");

            webRequest.timeout = 5;

            yield return webRequest.SendWebRequest();

            if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log("Error retrieving friends: " + webRequest.error);
                onResult.Invoke(null);
            }
            else
            {
                string responseText = webRequest.downloadHandler.text;
                onResult.Invoke(responseText);
            }
        }
    }

    public static UserStatus GetUserStatus(string username)
    {
        // An exact, case-sensitive match; the client's own name returns Yourself even if it is
        // also in clientFriends.
        if (username == clientAccount.username) return UserStatus.Yourself;
        else if(clientFriends.Contains(username)) return UserStatus.Friend;
        else return UserStatus.Unknown;
    }
}
