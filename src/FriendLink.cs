/*
 * A click on a friend entry adds that username to, or removes it from, the GameManager's share
 * list, according to the action set beforehand.
 */
using TMPro;
using UnityEngine;

public class FriendLink : MonoBehaviour
{
    [Header("References")]
    public TMP_Text usernameText;

    [HideInInspector] public string username;
    [HideInInspector] public FriendAction action;

    public void ProceedFriend()
    {
        // Any other FriendAction value does nothing.
        switch (action)
        {
            case FriendAction.Add:
                GameManager.Instance.AddSharelist(username);
                break;
            case FriendAction.Remove:
                GameManager.Instance.RemoveSharelist(username);
                break;
        }
    }
}
