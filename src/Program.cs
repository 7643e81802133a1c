/*
 * Builds the scene in code and runs it on the console. Main picks the file dialog samples when the
 * first argument is "samples", and the file-sharing canvas otherwise. It then starts the console
 * reader and hands the roots to PlayerLoop.Run, which returns once Application.Quit is requested.
 * BuildMainScene puts the manager components on one Canvas root, then makes each child and either
 * stores it in a GameManager or PopupManager field or binds a button to one of their methods. The
 * file and friend-row templates and the sharelist template get no parent, so they lie outside
 * every root and the player loop neither runs nor prints them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The start: builds in code what a scene holds in the editor (objects, references, button
/// listeners) and runs it in the player loop, on the console. "samples" starts the file dialog's
/// canvas sample instead of the main scene.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		// The length test keeps a run with no arguments from indexing past the array; any first
		// argument other than "samples", or none, gives the main scene.
		var roots = args.Length > 0 && args[0] == "samples" ? BuildSamplesScene() : BuildMainScene();
		// Started before the loop so that lines typed at any time queue up; each frame then
		// handles whatever has arrived.
		ConsoleScreen.ReadConsole();
		Debug.Log("Ligne vide : afficher l'écran ; click N ; type N TEXTE");
		// Blocks here, running one frame after another, until Application.Quit is requested, for
		// instance by the Quit button.
		new PlayerLoop(roots).Run();
	}

	public static GameObject[] BuildMainScene()
	{
		var canvas = new GameObject("Canvas");
		var root = canvas.transform;
		canvas.AddComponent<SettingsManager>();
		canvas.AddComponent<WebSocketManager>();
		canvas.AddComponent<Animator>();
		canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1280, 720);
		var gameManager = canvas.AddComponent<GameManager>();
		gameManager.yourselfColor = new Color(0.3f, 0.8f, 0.3f);
		gameManager.friendColor = new Color(0.3f, 0.6f, 1f);
		gameManager.unknownColor = new Color(0.8f, 0.5f, 0.2f);
		gameManager.nobodyColor = new Color(0.5f, 0.5f, 0.5f);

		gameManager.accountUsernameText = Add<TMP_Text>("Compte", root);
		gameManager.fileContainer = Add<Transform>("Fichiers", root);
		// A template rather than a scene object: it is never given a parent, so it stays outside
		// the roots the player loop walks.
		var file = new GameObject("Fichier");
		var fileLink = file.AddComponent<FileLink>();
		fileLink.icon = Add<Image>("Icône", file.transform);
		fileLink.filename = Add<TMP_Text>("Nom", file.transform);
		fileLink.owner = Add<TMP_Text>("Propriétaire", file.transform);
		fileLink.size = Add<TMP_Text>("Taille", file.transform);
		file.AddComponent<Button>().onClick.AddListener(fileLink.ShowFile);
		gameManager.filePrefab = file;

		gameManager.progressText = Add<TMP_Text>("Progression", root);
		// AddSlider hides the bar at first: its CanvasGroup alpha is 0, below the 0.5 the console
		// screen needs before it prints an object and its children.
		gameManager.progressGeneralSlider = AddSlider("Général", root);
		gameManager.progressTaskSlider = AddSlider("Tâche", root);
		gameManager.etaProgressText = Add<TMP_Text>("Paquets", root);
		gameManager.etaEtaText = Add<TMP_Text>("Restant", root);
		gameManager.etaSpeedText = Add<TMP_Text>("Vitesse", root);

		var info = Add<Transform>("Info", root);
		gameManager.fileInfoName = Add<TMP_Text>("Nom", info);
		gameManager.fileInfoSize = Add<TMP_Text>("Taille", info);
		gameManager.fileInfoOwner = Add<TMP_Text>("Propriétaire", info);
		// The chained assignment gives all three fields the same placeholder text at start.
		gameManager.fileInfoName.text = gameManager.fileInfoSize.text = gameManager.fileInfoOwner.text = "-";
		gameManager.sharelistContainer = Add<Transform>("Partages", info);
		gameManager.sharelistPrefab = new GameObject("Partage");
		gameManager.sharelistPrefab.AddComponent<TMP_Text>();
		AddButton("Upload", info, gameManager.UploadFile);
		gameManager.downloadButton = AddButton("Download", info, gameManager.DownloadFile);
		gameManager.renameButton = AddButton("Rename", info, gameManager.RenameFile);
		gameManager.sharelistButton = AddButton("Share", info, gameManager.SharelistFile);
		gameManager.deleteButton = AddButton("Delete", info, gameManager.DeleteFile);
		// Nothing is selected yet.
		gameManager.downloadButton.interactable = gameManager.renameButton.interactable = false;
		gameManager.sharelistButton.interactable = gameManager.deleteButton.interactable = false;
		// GameManager.Quit is static, so it is bound without an instance.
		AddButton("Quit", root, GameManager.Quit);

		// The popups are made as children of PopupManager's object; its popups array is filled
		// only at the end, once both exist.
		var popupManager = Add<PopupManager>("Popups", root);
		var rename = AddPopup("Rename", popupManager.transform);
		gameManager.renameInputField = Add<TMP_InputField>("Nouveau nom", rename.transform);
		AddButton("OK", rename.transform, gameManager.ConfirmRenameFile);
		AddButton("Cancel", rename.transform, popupManager.ClosePopup);
		var sharelist = AddPopup("Sharelist", popupManager.transform);
		gameManager.currentSharelistContainer = Add<Transform>("Partagé avec", sharelist.transform);
		// FriendPrefab sets no FriendLink.action, so the two row templates differ here only in
		// their object names.
		gameManager.currentSharelistPrefab = FriendPrefab("Retirer");
		gameManager.friendsSharelistContainer = Add<Transform>("Amis", sharelist.transform);
		gameManager.friendsSharelistPrefab = FriendPrefab("Ajouter");
		gameManager.unknownUsernameInputField = Add<TMP_InputField>("Nom d'utilisateur", sharelist.transform);
		AddButton("Add", sharelist.transform, gameManager.AddUnknown);
		AddButton("OK", sharelist.transform, gameManager.ConfirmSharelistFile);
		AddButton("Cancel", sharelist.transform, popupManager.ClosePopup);
		popupManager.popups = new[] { rename, sharelist };

		return new[] { canvas };
	}

	public static GameObject[] BuildSamplesScene()
	{
		var canvas = new GameObject("Canvas");
		var image = Add<RawImage>("RawImage", canvas.transform);
		var text = Add<Text>("Text", canvas.transform);
		// The two text samples share one Text output and the image sample gets the RawImage; the
		// two save samples get no output.
		Add<CanvasSampleOpenFileImage>("Open File Image", canvas.transform).output = image;
		Add<CanvasSampleOpenFileText>("Open File Text", canvas.transform).output = text;
		Add<CanvasSampleOpenFileTextMultiple>("Open File Text Multiple", canvas.transform).output = text;
		Add<CanvasSampleSaveFileImage>("Save File Image", canvas.transform);
		Add<CanvasSampleSaveFileText>("Save File Text", canvas.transform);
		return new[] { canvas };
	}

	/// <summary>A new child object of parent carrying T (for a Transform, its own).</summary>
	private static T Add<T>(string name, Transform parent) where T : Component
	{
		var gameObject = new GameObject(name);
		// Setting parent adds the object to the parent's child list, which is what puts it in the
		// scene the loop walks.
		gameObject.transform.parent = parent;
		// A new GameObject already carries its Transform, so Add<Transform> returns that one
		// instead of a second; for any other type GetComponent finds nothing and AddComponent
		// makes it.
		return gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
	}

	private static Button AddButton(string name, Transform parent, UnityAction onClick)
	{
		var button = Add<Button>(name, parent);
		button.onClick.AddListener(onClick);
		return button;
	}

	private static SliderLerp AddSlider(string name, Transform parent)
	{
		var canvasGroup = Add<CanvasGroup>(name, parent);
		canvasGroup.alpha = 0;
		var sliderLerp = canvasGroup.gameObject.AddComponent<SliderLerp>();
		sliderLerp.slider = canvasGroup.gameObject.AddComponent<Slider>();
		sliderLerp.lerpSpeed = 10;
		canvasGroup.gameObject.AddComponent<ActiveLerp>().canvasGroup = canvasGroup;
		return sliderLerp;
	}

	private static Popup AddPopup(string name, Transform parent)
	{
		var popup = Add<Popup>(name, parent);
		popup.popupName = name;
		popup.popupCanvas = popup.gameObject.AddComponent<CanvasGroup>();
		// Popups start hidden at alpha 0, so the console screen skips them and their buttons until
		// the alpha is raised.
		popup.popupCanvas.alpha = 0;
		return popup;
	}

	/// <summary>A share-list row: clicking it adds or removes the username, as FriendLink.action says.</summary>
	private static GameObject FriendPrefab(string name)
	{
		var row = new GameObject(name);
		var friendLink = row.AddComponent<FriendLink>();
		friendLink.usernameText = row.AddComponent<TMP_Text>();
		// The row's button calls ProceedFriend on the row's own FriendLink, whose usernameText is
		// the row's TMP_Text.
		row.AddComponent<Button>().onClick.AddListener(friendLink.ProceedFriend);
		return row;
	}
}
