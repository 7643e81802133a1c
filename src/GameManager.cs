/*
 * Runs the main screen of a file-sharing client. At startup it reads a stored token and fetches
 * the account, then the friend list, then the file list, with each step started from the previous
 * step's callback. Upload, download, rename, share and delete each set the busy state with
 * Process(true), post a JSON body carrying the account hash code to an API endpoint, and on
 * success restart GetFiles, which ends with Process(false). Upload and download split or rebuild
 * the file on a worker thread through Utilities. That worker reports via ThreadedProgress into
 * fields that Update copies to the UI on the main thread. selectedFile and the static IsProcessing
 * flag together decide what the detail panel shows and which buttons respond.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, giving other scripts static access to the GameManager that woke last.
	/// </summary>
	public static GameManager Instance;
	
	/// <summary>
	/// Animator parameter hashes. Active is set whenever progress is shown and cleared with the
	/// busy state. Expanded is set when ETA data arrives and cleared when work ends or when the
	/// upload request returns.
	/// </summary>
	private static readonly int Active = Animator.StringToHash("active");
	private static readonly int Expanded = Animator.StringToHash("expanded");

	/// <summary>
	/// Written only by Process. ShowFile reads it to keep every action button disabled while a
	/// request is running.
	/// </summary>
	private static bool IsProcessing;
	/// <summary>
	/// Taken from the MAC address at Awake. It is sent with upload and download requests and passed
	/// to StartWebSocketProgress.
	/// </summary>
	private string clientId;

	[Header("Settings")]
	public Color yourselfColor;
	public Color friendColor;
	public Color unknownColor;
	public Color nobodyColor;
	
	[Header("References")]
	public Transform fileContainer;
	public GameObject filePrefab;
	[Space(10)]
	public TMP_Text progressText;
	public SliderLerp progressGeneralSlider;
	public SliderLerp progressTaskSlider;
	[Space(10)]
	public TMP_Text etaProgressText;
	public TMP_Text etaEtaText;
	public TMP_Text etaSpeedText;
	[Space(10)]
	public TMP_Text fileInfoName;
	public TMP_Text fileInfoSize;
	public TMP_Text fileInfoOwner;
	public Transform sharelistContainer;
	public GameObject sharelistPrefab;
	public Button renameButton;
	public Button sharelistButton;
	public Button downloadButton;
	public Button deleteButton;
	[Space(20)]
	public TMP_InputField renameInputField;
	[Space(10)]
	public Transform currentSharelistContainer;
	public GameObject currentSharelistPrefab;
	public Transform friendsSharelistContainer;
	public GameObject friendsSharelistPrefab;
	public TMP_InputField unknownUsernameInputField;
	[Space(20)]
	public TMP_Text accountUsernameText;
	
	/// <summary>
	/// A null value means no file is shown. GetFiles replaces it with the fresh server entry that
	/// has the same id.
	/// </summary>
	private FileData selectedFile;
	/// <summary>
	/// Working copy of the selected file's share list while the popup is open. ConfirmSharelistFile
	/// compares it with selectedFile.friends before sending anything.
	/// </summary>
	private List<string> tmpFriends;
	
	private WebSocketManager webSocketManager;
	private Animator anim;
	private CanvasScaler interfaceCanvas;
	private SettingsManager settingsManager;
	/// <summary>
	/// Keyed by "." plus the sprite name, so a sprite named pdf is found under ".pdf", which is the
	/// form GetIcon expects.
	/// </summary>
	private Dictionary<string, Sprite> icons;
		
    /// <summary>
    /// Called from worker threads, so it only stores the values and raises a flag; Update applies
    /// them on the main thread. If two calls land in the same frame, only the second set reaches
    /// the UI.
    /// </summary>
    private void ThreadedProgress(int? general, int? task, string text) 
    {
	    _bgGeneral = general;
	    _bgTask = task;
	    _bgText = text;
	    _needsUIRefresh = true;
    }

    /// <summary>
    /// Settings are read first, and ApiBaseUrl is set before GetCredentials starts the network
    /// chain, because every request builds its URL from that base.
    /// </summary>
    private void Awake()
	{
		Instance = this;

		selectedFile = null;
		webSocketManager = GetComponent<WebSocketManager>();
		anim = GetComponent<Animator>();
		interfaceCanvas = GetComponent<CanvasScaler>();
		settingsManager = GetComponent<SettingsManager>();

		var highResolutionEnabled = settingsManager.GetSettingValue<bool>("highResolutionEnabled");
		// Only the reference height changes: 1440 when highResolutionEnabled is true, otherwise
		// 720. The width keeps its editor value.
		interfaceCanvas.referenceResolution = new Vector2(interfaceCanvas.referenceResolution.x, highResolutionEnabled ? 1440 : 720);

		LoadIcons();
		clientId = Utilities.GetMacAddress();

		AccountManager.ApiBaseUrl = settingsManager.GetSettingValue<string>("apiBaseUrl");
		GetCredentials();
	}

	private int? _bgGeneral;
	private int? _bgTask;
	private volatile string _bgText;
	private bool _needsUIRefresh = false;
	
    /// <summary>
    /// The flag is cleared before UpdateProgress runs, so a worker call arriving later in the frame
    /// is picked up on the next frame.
    /// </summary>
    private void Update()
    {
	    if (!_needsUIRefresh) return;

	    _needsUIRefresh = false;
	    UpdateProgress(_bgGeneral, _bgTask, _bgText);
    }

    /// <summary>
    /// Loads every sprite under Resources/Icons. When two sprites share a name, the first one
    /// loaded is kept and a warning is logged.
    /// </summary>
    private void LoadIcons()
    {
	    icons = new Dictionary<string, Sprite>();
	    
	    var loadedIcons = Resources.LoadAll<Sprite>("Icons");
	    foreach (var icon in loadedIcons)
	    {
		    var key = "." + icon.name;

		    var added = icons.TryAdd(key, icon);
		    if (!added) Debug.LogWarning($"Un doublon a été trouvé pour le nom d'icône : {key}. Il sera ignoré.");
	    }

	    Debug.Log($"Chargement terminé : {icons.Count} icônes ont été ajoutées au dictionnaire.");
    }

    /// <summary>
    /// The extension must include its leading dot, for example ".png". Unknown extensions fall back
    /// to the sprite stored under ".default".
    /// </summary>
    public Sprite GetIcon(string extension)
    {
        if (icons != null && icons.TryGetValue(extension, out Sprite icon))
        {
            return icon;
        }

        Debug.Log($"Utilisation du default pour {extension}.");
        return icons[".default"];
    }
    
    /// <summary>
    /// Reads the token saved at HashCodeFilePath and requests the matching account; startup
    /// continues in OnCredentialsReceived.
    /// </summary>
    private void GetCredentials() {
	    // Application.Quit does not return early, so the method returns itself when the token file
	    // is missing.
	    if (!File.Exists(AccountManager.HashCodeFilePath)) {
		    Application.Quit();
		    return;
	    }
	    
	    var hashCode = File.ReadAllText(AccountManager.HashCodeFilePath);
	    
	    StartCoroutine(AccountManager.GetAccount(hashCode, OnCredentialsReceived));
    }

    /// <summary>
    /// Stores the parsed account in AccountManager.clientAccount. An account with an empty username
    /// is treated like a missing response, and the friend list is requested only after a username
    /// is present.
    /// </summary>
    private void OnCredentialsReceived(string accountInfo) {
	    // As above, Quit does not stop this method, so it returns on an empty response.
	    if (string.IsNullOrEmpty(accountInfo)) {
		    Application.Quit();
		    return;
	    }
	    
	    var clientAccountResponse = JsonUtility.FromJson<AccountData>(accountInfo);
	    AccountManager.clientAccount = clientAccountResponse.data;
	    
	    if (string.IsNullOrEmpty(AccountManager.clientAccount.username)) {
		    Application.Quit();
		    return;
	    }
	    accountUsernameText.text = AccountManager.clientAccount.username;
	    
	    StartCoroutine(AccountManager.GetFriends(GetFriends));
    }
    
    /// <summary>
    /// Callback for the friend request. It stores the friend usernames and then starts the first
    /// file-list load.
    /// </summary>
    private void GetFriends(string friendsInfo) {
	    var clientFriendsResponse = JsonUtility.FromJson<FriendsData>(friendsInfo);
	    AccountManager.clientFriends = clientFriendsResponse.data;
	    
	    StartCoroutine(GetFiles());
    }
    
    /// <summary>
    /// Also serves as the shared refresh after every action: it sets the busy state itself and
    /// always clears it at the end, on failure too. general defaults to -1, which hides the general
    /// slider. Action callers pass 100 so it shows full, and the task slider is always hidden here.
    /// </summary>
    private IEnumerator GetFiles(int general = -1)
    {
	    Process(true);
	    UpdateProgress(general, -1, "Requête de rafraîchissement");

	    var requestBody = new TokenRequest<string>(AccountManager.clientAccount.hash_code);
	    var parameter = JsonConvert.SerializeObject(requestBody);
	    var postBody = Encoding.UTF8.GetBytes(parameter);

	    using var clientRequest = new UnityWebRequest($"{AccountManager.ApiBaseUrl}/ICSD/get-files", "POST");
	    clientRequest.uploadHandler = new UploadHandlerRaw(postBody);
	    clientRequest.downloadHandler = new DownloadHandlerBuffer();
	    clientRequest.SetRequestHeader("Content-Type", "application/json");

	    yield return clientRequest.SendWebRequest();
	    
	    if (clientRequest.result == UnityWebRequest.Result.Success) {
		    var clientResponse = JsonUtility.FromJson<GetFileResponse>(clientRequest.downloadHandler.text);
		    DisplayFiles(clientResponse.files);

		    // The old selection object is swapped for the matching fresh entry by id, so the panel
		    // and later requests use current server data. If no entry matches, the panel is
		    // cleared.
		    if (selectedFile != null) {
			    var isSelectedFileExist = false;
			    foreach (var data in clientResponse.files) {
				    if (data.id != selectedFile.id) continue;

				    selectedFile = data;
				    RefreshFileView();
				    isSelectedFileExist = true;

				    break;
			    }

			    if (!isSelectedFileExist) ResetFileView();
		    }
	    }
	    else {
		    Debug.LogError($"Connexion au serveur impossible : {clientRequest.error}");
	    }
	    
	    Process(false);
    }
    
    /// <summary>
    /// Removes the current file entries and creates one prefab per file, handing each FileData to
    /// its FileLink.
    /// </summary>
    private void DisplayFiles(FileData[] files)
    {
	    foreach (Transform child in fileContainer) Destroy(child.gameObject);

	    foreach (var file in files)
		{
		    var fileGameObject = Instantiate(filePrefab, fileContainer);
		    var fileLink = fileGameObject.GetComponent<FileLink>();

		    fileLink.Setup(file);
		}		
	}

    /// <summary>
    /// Opens a file picker; the chosen paths arrive in OnPathReceived.
    /// </summary>
    public void UploadFile()
    {
	    Utilities.BrowseFile(OnPathReceived);
    }

    private void OnPathReceived(string[] paths)
    {
	    // An empty selection, such as a cancelled picker, returns before the busy state is set.
	    if (paths.Length < 1) return;

	    Process(true);
	    ResetProgress(true, true);
        UpdateProgress(0, 0, "Décomposition du fichier");

	    StartCoroutine(ProcessFileToParts(paths[0]));
    }
    
    private IEnumerator ProcessFileToParts(string filePath) {
        // Splits the file on a worker thread: its encrypted base64 text goes in parts of 10485760
        // characters. For example, a 25 MiB file gives 34952576 characters, so four parts.
        var fileToPartsTask = Utilities.FileToPartsAsync(filePath, ThreadedProgress, 10485760); // Thread

        // Polls once per frame so the main thread keeps rendering while the Task runs.
        while (!fileToPartsTask.IsCompleted)
            yield return null;

        // A faulted split releases the busy state here, as nothing else will.
        if (fileToPartsTask.IsFaulted) {
	        Debug.LogError($"Erreur pendant la décomposition du fichier : {fileToPartsTask.Exception}");
	        Process(false);
	        yield break;
        }

        // Result is read only after the task has completed without fault.
        var parts = fileToPartsTask.Result;
        // General 33 marks the split stage as done, and task -1 hides the task slider until the
        // WebSocket reports.
        UpdateProgress(33, -1, "Requête d'envoi");
        
        yield return StartCoroutine(ProcessUploadFile(filePath, parts)); // Main Thread
    }

    /// <summary>
    /// Builds the upload body from the file name, its size in bytes read from disk, every part,
    /// clientId and the hash code, and serializes it with Newtonsoft.
    /// </summary>
    private IEnumerator ProcessUploadFile(string filePath, List<string> parts) {
	    var requestBody = new UploadRequest<string, long, List<string>, string, string>(
		    Path.GetFileName(filePath),
		    new FileInfo(filePath).Length,
		    parts,
		    clientId,
		    AccountManager.clientAccount.hash_code
	    );
	    var parameter = JsonConvert.SerializeObject(requestBody);
	    var postBody = Encoding.UTF8.GetBytes(parameter);

	    using var request = new UnityWebRequest($"{AccountManager.ApiBaseUrl}/ICSD/upload", "POST");
	    request.uploadHandler = new UploadHandlerRaw(postBody);
	    request.downloadHandler = new DownloadHandlerBuffer();
	    request.SetRequestHeader("Content-Type", "application/json");
	    
	    ResetProgress(false, true);
	    // Progress tracking starts before the request is sent, so server-side progress can reach
	    // UpdateProgress and UpdateEta while the coroutine waits.
	    webSocketManager.StartWebSocketProgress(clientId, 67, UpdateProgress, UpdateEta);
	    yield return request.SendWebRequest();

	    // ETA details are collapsed as soon as the request returns, whether it succeeded or not.
	    anim.SetBool(Expanded, false);
	    // On success, GetFiles(100) clears the busy state; on failure, Process(false) does it
	    // here.
	    if (request.result == UnityWebRequest.Result.Success) {
		    StartCoroutine(GetFiles(100));
	    }
	    else {
		    Debug.LogError($"Connexion au serveur impossible : {request.error}");
		    Process(false);
	    }
    }
    
    /// <summary>
    /// Works on whatever selectedFile is at the moment of the click. ShowFile enables the button
    /// only while a file is shown and nothing is running.
    /// </summary>
    public void DownloadFile() {
	    Process(true);
	    ResetProgress(true, true);
	    UpdateProgress(0, -1, "Requête de téléchargement");
	    StartCoroutine(ProcessDownloadFile(selectedFile));
    }

    /// <summary>
    /// The general slider moves through stages: 0 on request, 33 handed to the WebSocket tracking,
    /// 67 at rebuild, and 100 after the closing refresh. The response carries all parts, which
    /// PartsToFileAsync joins on a worker thread.
    /// </summary>
    private IEnumerator ProcessDownloadFile(FileData file) {
        var requestBody = new DownloadRequest<string, string, string>(
            file.id, 
            clientId,
            AccountManager.clientAccount.hash_code
        );
        var parameter = JsonConvert.SerializeObject(requestBody);
        var postBody = Encoding.UTF8.GetBytes(parameter);

        using var request = new UnityWebRequest(AccountManager.ApiBaseUrl + "/ICSD/download", "POST");
        request.uploadHandler = new UploadHandlerRaw(postBody);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        ResetProgress(false, true);
        webSocketManager.StartWebSocketProgress(clientId, 33, UpdateProgress, UpdateEta);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success) {
	        Debug.LogError("Erreur HTTP: " + request.error);
	        Process(false);
	        yield break;
        }

        var jsonResponse = request.downloadHandler.text;
        var data = JsonConvert.DeserializeObject<DownloadResponse>(jsonResponse);
        
        ResetProgress(false, true);
        UpdateProgress(67, 0, "Recomposition du fichier");

        // Thread
        var downloadPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", Path.GetFileName(file.name));
        // Path.GetFileName drops any folder part of the server name, so the file is written
        // directly in the user's Downloads folder.
        var partsToFileTask = Utilities.PartsToFileAsync(data.parts, downloadPath, ThreadedProgress);

        // Attendre la fin de la tâche
        while (!partsToFileTask.IsCompleted)
        {
            yield return null;
        }

        // A false result is handled like a fault: the error is logged and the busy state is
        // released.
        if (partsToFileTask.IsFaulted || !partsToFileTask.Result) {
	        Debug.LogError("Erreur lors de la reconstruction du fichier." + partsToFileTask.Exception?.ToString());
	        Process(false);
            yield break;
        }

        try
        {
	        // Opens Windows Explorer with the new file highlighted. Forward slashes are turned
	        // into backslashes first, and a failure here is only logged because the file is
	        // already written.
	        System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + downloadPath.Replace("/", @"\") + "\"");
        }
        catch (Exception ex)
        {
	        Debug.LogError($"Erreur de l'explorateur de fichier : {ex.Message}");
        }

        // The busy state is cleared, and the following GetFiles call sets it again until the list
        // has reloaded.
        Process(false);
        StartCoroutine(GetFiles(100));
    }
    
    /// <summary>
    /// The popup's input field already holds the file name, since ShowFile fills it for the owner.
    /// </summary>
    public void RenameFile() {
	    PopupManager.Instance.OpenPopup("Rename");
    }
    
    /// <summary>
    /// The popup is closed first, so it closes on every path.
    /// </summary>
    public void ConfirmRenameFile()
    {
	    PopupManager.Instance.ClosePopup ();
	    
	    var newName = renameInputField.text;
	    if (string.IsNullOrEmpty(newName)) return;
	    if (newName == selectedFile.name) return;
	    // Names with any of the characters \ / : * ? " < > | are dropped without a message. For
	    // example, "a:b.txt" returns here.
	    if (Regex.IsMatch(newName, @"[\\/:*?""<>|]")) return;

	    Process(true);
	    ResetProgress(true, true);
	    UpdateProgress(0, -1, "Requête de renommage");
	    StartCoroutine(ProcessRenameFile(newName));
    }
    
    /// <summary>
    /// On success the list reload clears the busy state; on failure Process(false) does.
    /// </summary>
    private IEnumerator ProcessRenameFile(string newName) {
        var requestBody = new RenameRequest<string, string, string>(
            selectedFile.id, 
            newName,
            AccountManager.clientAccount.hash_code
        );
        var parameter = JsonConvert.SerializeObject(requestBody);
        var postBody = Encoding.UTF8.GetBytes(parameter);

        using var request = new UnityWebRequest(AccountManager.ApiBaseUrl + "/ICSD/rename", "POST");
        request.uploadHandler = new UploadHandlerRaw(postBody);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();
        
        if (request.result == UnityWebRequest.Result.Success) {
	        StartCoroutine (GetFiles (100));
        } else {
	        Debug.LogError($"Connexion au serveur impossible : {request.error}");
	        Process(false);
        }
    }
    
    /// <summary>
    /// Rebuilds both columns. Names in tmpFriends go to the current column with a Remove action,
    /// and account friends not already shared go to the other column with an Add action, so a
    /// friend never appears in both. Shared users who are not friends appear only in the current
    /// column.
    /// </summary>
    private void RefreshSharelist() {
	    foreach (Transform child in currentSharelistContainer) Destroy(child.gameObject);
	    foreach (Transform child in friendsSharelistContainer) Destroy(child.gameObject);
	    
	    foreach (var friend in tmpFriends) {
	        var link = Instantiate(currentSharelistPrefab, currentSharelistContainer).GetComponentInChildren<FriendLink>();
	        link.usernameText.text = friend;
	        link.usernameText.color = GetColor(friend);
	        link.username = friend;
	        link.action = FriendAction.Remove;
	    }
	    
	    foreach (var friend in AccountManager.clientFriends) {
	        if (tmpFriends.Contains(friend)) continue;

	        var link = Instantiate(friendsSharelistPrefab, friendsSharelistContainer).GetComponentInChildren<FriendLink>();
	        link.usernameText.text = friend;
	        link.usernameText.color = GetColor(friend);
	        link.username = friend;
	        link.action = FriendAction.Add;
	    }
    }
    
    /// <summary>
    /// Duplicates are ignored. The rebuild moves the user from the friends column to the current
    /// one.
    /// </summary>
    public void AddSharelist(string username)
    {
	    if (tmpFriends.Contains(username)) return;
	    
	    tmpFriends.Add(username);
	    RefreshSharelist();
    }
    
    /// <summary>
    /// Removing a friend returns them to the friends column on rebuild; a non-friend simply
    /// disappears.
    /// </summary>
    public void RemoveSharelist(string username)
    {
	    if (!tmpFriends.Contains(username)) return;
	    
	    tmpFriends.Remove(username);
	    RefreshSharelist();
    }
    
    /// <summary>
    /// A new list is built, so popup edits do not touch selectedFile.friends until the server
    /// confirms and GetFiles reloads it.
    /// </summary>
    public void SharelistFile()
    {
	    tmpFriends = new List<string>(selectedFile.friends);
	    RefreshSharelist();
	    
	    PopupManager.Instance.OpenPopup("Sharelist");
    }
    
    /// <summary>
    /// The typed name is added only if the server reports that the account exists. The input is
    /// cleared only then, and an unknown name leaves everything as it was.
    /// </summary>
    public void AddUnknown() {
	    var username = unknownUsernameInputField.text;
	    StartCoroutine(ProcessAddUnknown(username));
    }
    
    private IEnumerator ProcessAddUnknown(string username) {
        var requestBody = new CheckRequest<string>(username);
        var parameter = JsonConvert.SerializeObject(requestBody);
        var postBody = Encoding.UTF8.GetBytes(parameter);

        using var request = new UnityWebRequest(AccountManager.ApiBaseUrl + "/Accounts/check", "POST");
        request.uploadHandler = new UploadHandlerRaw(postBody);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();
        
        if (request.result == UnityWebRequest.Result.Success) {
	        var response = JsonUtility.FromJson<CheckResponse>(request.downloadHandler.text);
	        if (!response.exists) yield break;
	        
	        unknownUsernameInputField.text = "";
	        AddSharelist(username);
        } else {
	        Debug.LogError($"Connexion au serveur impossible : {request.error}");
	        Process(false);
        }
    }
    
    /// <summary>
    /// SequenceEqual compares order too: a current list [a, b] and an edited list [b, a] still send
    /// a request. When selectedFile.friends is null, the request is always sent.
    /// </summary>
    public void ConfirmSharelistFile()
    {
	    PopupManager.Instance.ClosePopup ();
	    
	    if (selectedFile.friends != null && selectedFile.friends.SequenceEqual(tmpFriends)) return;
	    
	    Process(true);
	    ResetProgress(true, true);
	    UpdateProgress(0, -1, "Requête de partages");
	    StartCoroutine(ProcessSharelistFile());
    }
    
    /// <summary>
    /// Sends the full edited list, replacing the server's share list for the file.
    /// </summary>
    private IEnumerator ProcessSharelistFile() {
        var requestBody = new SharelistRequest<string, string[], string>(
            selectedFile.id, 
            tmpFriends.ToArray(),
            AccountManager.clientAccount.hash_code
        );
        var parameter = JsonConvert.SerializeObject(requestBody);
        var postBody = Encoding.UTF8.GetBytes(parameter);

        using var request = new UnityWebRequest(AccountManager.ApiBaseUrl + "/ICSD/update-friends", "POST");
        request.uploadHandler = new UploadHandlerRaw(postBody);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();
        
        if (request.result == UnityWebRequest.Result.Success) {
	        StartCoroutine (GetFiles (100));
        } else {
	        Debug.LogError($"Connexion au serveur impossible : {request.error}");
	        Process(false);
        }
    }
    
    /// <summary>
    /// Starts the delete request for the selected file right away; this method asks for no
    /// confirmation.
    /// </summary>
    public void DeleteFile() {
	    Process(true);
	    ResetProgress(true, true);
	    UpdateProgress(0, -1, "Requête de suppression");
	    StartCoroutine(ProcessDeleteFile());
    }
    
    private IEnumerator ProcessDeleteFile() {
        var requestBody = new DeleteRequest<string, string>(
            selectedFile.id, 
            AccountManager.clientAccount.hash_code
        );
        var parameter = JsonConvert.SerializeObject(requestBody);
        var postBody = Encoding.UTF8.GetBytes(parameter);

        using var request = new UnityWebRequest(AccountManager.ApiBaseUrl + "/ICSD/delete", "POST");
        request.uploadHandler = new UploadHandlerRaw(postBody);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();
        
        if (request.result == UnityWebRequest.Result.Success) {
	        StartCoroutine (GetFiles (100));
        } else {
	        Debug.LogError($"Connexion au serveur impossible : {request.error}");
	        Process(false);
        }
    }
    
    /// <summary>
    /// Used by Process so the button states follow each change of the busy flag.
    /// </summary>
    private void RefreshFileView() => ShowFile(selectedFile);
    
    /// <summary>
    /// The selection is updated even for null, but a null file returns before any label changes, so
    /// the panel keeps its previous contents.
    /// </summary>
    public void ShowFile(FileData file) {
	    selectedFile = file;
	    if (file == null) return;

	    fileInfoName.text = file.name;
	    // file.size is parsed as a long, so sizes of 2 GiB or more are shown too.
	    fileInfoSize.text = Utilities.FormatSize(long.Parse(file.size));
	    // Only an owner that is exactly the user's name is shown as "Vous".
	    fileInfoOwner.text = file.owner == AccountManager.clientAccount.username ? "Vous" : file.owner;
	    fileInfoOwner.color = GetColor(file.owner);
	    
	    foreach (Transform child in sharelistContainer) Destroy(child.gameObject);

	    foreach (var friend in file.friends) {
		    var tmpText = Instantiate(sharelistPrefab, sharelistContainer).GetComponent<TMP_Text>();
		    tmpText.text = friend;
		    tmpText.color = GetColor(friend);
	    }
	    
	    // A file with no shares shows a single "Aucun" line in nobodyColor.
	    if (file.friends.Length < 1) {
		    var tmpText = Instantiate(sharelistPrefab, sharelistContainer).GetComponent<TMP_Text>();
		    tmpText.text = "Aucun";
		    tmpText.color = nobodyColor;
	    }
	    
	    // Rename, share and delete require that the user is the owner and that nothing is running.
	    // Download requires only that nothing is running.
	    var owner = file.owner == AccountManager.clientAccount.username;
	    renameButton.interactable = owner && !IsProcessing;
	    sharelistButton.interactable = owner && !IsProcessing;
	    downloadButton.interactable = !IsProcessing;
	    deleteButton.interactable = owner && !IsProcessing;
	    
	    if (owner) renameInputField.text = file.name;
    }
    
    /// <summary>
    /// Clears the selection, the labels and the share list, and disables every action button.
    /// </summary>
    private void ResetFileView() {
	    selectedFile = null;
	    
	    // File Informations
	    fileInfoName.text = "-";
	    fileInfoSize.text = "-";
	    fileInfoOwner.text = "-";
	    fileInfoOwner.color = Color.white;

	    foreach (Transform child in sharelistContainer) Destroy(child.gameObject);
	    
	    // Interactables
	    renameButton.interactable = false;
	    sharelistButton.interactable = false;
	    downloadButton.interactable = false;
	    deleteButton.interactable = false;
    }

    /// <summary>
    /// SetValueInstant jumps to 0 without lerping, so a new stage does not animate down from the
    /// previous stage's value.
    /// </summary>
    private void ResetProgress(bool general, bool task) {
	    if (general) progressGeneralSlider.SetValueInstant(0);
	    if (task) progressTaskSlider.SetValueInstant(0);
    }
    
    /// <summary>
    /// For each slider, null leaves it untouched, -1 hides it, and any other value shows it and
    /// lerps to that value. For example, (33, -1, text) moves the general slider to 33 and hides
    /// the task slider. Null or empty text keeps the previous label, and the panel is always
    /// activated.
    /// </summary>
    private void UpdateProgress(int? general, int? task, string text) {
        anim.SetBool(Active, true);
        if (general.HasValue) {
            if (general.Value == -1) {
                progressGeneralSlider.GetComponent<ActiveLerp>().SetActive(false);
            } else {
                progressGeneralSlider.GetComponent<ActiveLerp>().SetActive(true);
                progressGeneralSlider.SetValue(general.Value);
            }
        }
        if (task.HasValue) {
            if (task.Value == -1) {
                progressTaskSlider.GetComponent<ActiveLerp>().SetActive(false);
            } else {
                progressTaskSlider.GetComponent<ActiveLerp>().SetActive(true);
                progressTaskSlider.SetValue(task.Value);
            }
        }

        if (!string.IsNullOrEmpty(text)) {
            progressText.text = text;
        }
    } // Main Thread
    
    /// <summary>
    /// Called by the WebSocket tracking; the first call expands the ETA area.
    /// </summary>
    private void UpdateEta(string progress, string eta, string speed) {
	     anim.SetBool(Expanded, true);
	     
	     etaProgressText.text = progress;
	     etaEtaText.text = eta;
	     etaSpeedText.text = speed;
    } // Main Thread
	
	/// <summary>
	/// Clearing the flag also collapses the ETA area. The closing redraw updates the button states
	/// to match the new flag.
	/// </summary>
	private void Process(bool state) {
		IsProcessing = state;
		anim.SetBool(Active, state);
		
		if (!state) anim.SetBool(Expanded, false);
		RefreshFileView();
	}
	
	/// <summary>
	/// Any status other than Yourself or Friend gets unknownColor.
	/// </summary>
	public Color GetColor(string username) => GetColor(AccountManager.GetUserStatus(username));
	
	private Color GetColor(UserStatus userStatus) {
		return userStatus switch {
			UserStatus.Yourself => yourselfColor,
			UserStatus.Friend => friendColor,
			_ => unknownColor
		};
	}
	
	/// <summary>
	/// Static wrapper so UI events and other scripts can quit through Utilities.
	/// </summary>
	public static void Quit() => Utilities.Quit();
}
