using UnityEngine;
using System;
using System.IO;

public class SettingsManager : MonoBehaviour
{
    public SettingsData settings = new SettingsData();  // Contient les paramètres

    private string settingsFilePath;

    void Awake()
    {
        // This is a folder only; settings.json is appended on every read and write.
        settingsFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Appdata", "LocalLow", "ZendeRen", "DarkLauncher", "darklauncher");

        LoadSettings();  // Charger les paramètres au démarrage
    }

    // Charger les paramètres à partir du fichier JSON
    void LoadSettings()
    {
        if (File.Exists(Path.Combine(settingsFilePath, "settings.json")))
        {
            // Lire et désérialiser le fichier JSON
            string json = File.ReadAllText(Path.Combine(settingsFilePath, "settings.json"));
            // A file that exists but holds invalid JSON throws here and is not replaced by
            // defaults.
            settings = JsonUtility.FromJson<SettingsData>(json);
        }
        else
        {
            // Si le fichier n'existe pas, on crée un fichier avec les paramètres par défaut
            settings = new SettingsData();
            // Writes the defaults now so the file exists on the next start.
            SaveSettings();  // Sauvegarder les paramètres par défaut
        }
    }

    // Sauvegarder les paramètres dans le fichier JSON
    void SaveSettings()
    {
        // CreateDirectory also builds any missing parent folders.
        if (!Directory.Exists(settingsFilePath))
            Directory.CreateDirectory(settingsFilePath);
        // Sérialiser en JSON avec formatage lisible
        string json = JsonUtility.ToJson(settings, true); // 'true' pour mettre en forme le JSON

        // Écrire le JSON dans le fichier
        File.WriteAllText(Path.Combine(settingsFilePath, "settings.json"), json);
    }

    /// <summary>
    /// Reads a public SettingsData field by its exact name. There is no conversion, so asking for
    /// an int field as float fails. A missing name or a wrong T logs an error and returns
    /// default(T).
    /// </summary>
    public T GetSettingValue<T>(string settingName)
    {
        // Utiliser la réflexion pour obtenir la valeur du champ dynamiquement
        var field = typeof(SettingsData).GetField(settingName);

        if (field != null)
        {
            object value = field.GetValue(settings);

            if (value is T)
                return (T)value;

            Debug.LogError($"Type mismatch for setting '{settingName}'. Expected {typeof(T)}, but got {value.GetType()}.");
            return default(T);
        }

        Debug.LogError($"The setting '{settingName}' does not exist.");
        return default(T);
    }
}

[Serializable]
public class SettingsData
{
    public bool aestheticEnabled = false;
    public bool highResolutionEnabled = false;

    /// <summary>
    /// Range only limits the Inspector slider; values loaded from JSON are not clamped.
    /// </summary>
    [Range(3, 5)]
    public int gamesPerRow = 3;

    public int afterGameStart = 1;

    /// <summary>
    /// Base address of the web service; the socket address turns its http(s) into ws(s).
    /// </summary>
    public string apiBaseUrl = "https://fileshare.example/api";
}
