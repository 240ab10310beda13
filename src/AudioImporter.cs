using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using SFB;
using UnityEngine.UI;

/// <summary>
/// The AudioImporter manages the import process for files.
/// Handles import lifecycle, including unzipping, file processing, and UI updates.
/// Ensures proper state transitions and cleanup after completion.
/// </summary>
public class AudioImporter : MonoBehaviour
{
    // UI Elements
    [Header("Import Progress")]
    public Image importProgressBar;
    public TextMeshProUGUI importProgressText;

    // File paths
    private string tempImportFolder;
    private string selectedZipPath; // Stores the selected file path

    public GameObject unzippingPanel;
    public GameObject importerWindow;
    [System.Serializable]
    private class PlaylistsEntry
    {
        public string playlist;
        public int plID;
        public string time;
    }

    [System.Serializable]
    private class PlaylistsWrapper
    {
        public List<PlaylistsEntry> playlists;
    }

    /// <summary>
    /// Starts the import process (called from the UI button).
    /// </summary>
    public void StartImportProcess()
    {
        StartCoroutine(ImportProcess());
    }
    private IEnumerator ImportProcess()
    {
        // The short delay lets the calling UI finish its transition before the native file dialog
        // opens.
        yield return new WaitForSeconds(0.2f); // Allow UI transition
        GoImportProcess();
    }

    public void GoImportProcess()
    {

        var extensions = new[]
        {
            new ExtensionFilter("ZIP Files", "zip"),
        };

        string[] paths = StandaloneFileBrowser.OpenFilePanel("Select ZIP File", "", extensions, false);

        // The array is empty, or holds an empty path, when the user cancels the dialog.
        if (paths.Length > 0 && !string.IsNullOrEmpty(paths[0]))
        {
            selectedZipPath = paths[0];
            Debug.Log("Selected ZIP File: " + selectedZipPath);
            unzippingPanel.SetActive(true);
            StartCoroutine(DelayedTempFolderCreation());
        }
        else
        {
            Debug.Log("No file selected.");
        }
    }
    private IEnumerator DelayedTempFolderCreation()
    {
        unzippingPanel.SetActive(true); // Ensure "Unzipping..." is shown
        // Waiting one frame lets the "Unzipping..." panel render before the synchronous copy and
        // extract block the main thread.
        yield return null; // Wait one frame (allows UI to update)

        CreateTempFolder();
    }
    /// <summary>
    /// Creates a temporary folder in `persistentDataPath` for importing.
    /// </summary>
    private void CreateTempFolder()
    {
        string randomString = GenerateRandomString(5);
        // A 5-character random suffix separates this import's temp folder from leftovers of
        // earlier imports in persistentDataPath.
        tempImportFolder = Path.Combine(Application.persistentDataPath, "import_" + randomString);

        if (!Directory.Exists(tempImportFolder))
        {
            Directory.CreateDirectory(tempImportFolder);
            Debug.Log("Created temp folder: " + tempImportFolder);
        }

        CopyZipToTempFolder();
    }

    /// <summary>
    /// Copies the selected ZIP file to the temp folder, leaving the original in place.
    /// </summary>
    private void CopyZipToTempFolder()
    {
        if (string.IsNullOrEmpty(selectedZipPath) || !File.Exists(selectedZipPath))
        {
            Debug.LogError("Selected ZIP file is missing or invalid.");
            unzippingPanel.SetActive(false);
            return;
        }

        string copiedZipPath = Path.Combine(tempImportFolder, Path.GetFileName(selectedZipPath));

        try
        {
            // Overwrite is allowed because the ZIP's file name may already exist in a reused temp
            // folder. The user's original file is left untouched.
            File.Copy(selectedZipPath, copiedZipPath, true);
            Debug.Log("Moved ZIP to: " + copiedZipPath);

            ExtractZip(copiedZipPath); // Now extract, then delete
        }
        catch (IOException ex)
        {
            unzippingPanel.SetActive(false);
            Debug.LogError("Error moving ZIP file: " + ex.Message);
        }
    }
    /// <summary>
    /// Deletes only the temp import folder without reloading the scene.
    /// Used when import structure is invalid but user can retry.
    /// </summary>
    private void CleanupTempFolderOnly()
    {
        try
        {
            // Unlike CleanupTempFolder, this path never reloads the scene, so the user can pick
            // another ZIP.
            if (!string.IsNullOrEmpty(tempImportFolder) && Directory.Exists(tempImportFolder))
            {
                Directory.Delete(tempImportFolder, true);
                Debug.Log("Deleted temp import folder: " + tempImportFolder);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error deleting temp folder: " + ex.Message);
        }
    }
    /// <summary>
    /// Extracts the ZIP file into the temp folder, then deletes the copied ZIP.
    /// </summary>
    private void ExtractZip(string zipFilePath)
    {
        try
        {
            // The copied ZIP sits inside the extraction folder itself and is deleted right after
            // extraction, so only the extracted entries are left for validation.
            ZipFile.ExtractToDirectory(zipFilePath, tempImportFolder);

            Debug.Log("Extracted ZIP contents to: " + tempImportFolder);
            File.Delete(zipFilePath);
            Debug.Log("Deleted original ZIP file after extraction.");

            // Both required folders must exist before anything is moved into the library. On
            // failure the temp folder is removed and nothing in persistentDataPath changes.
            if (!ValidateExtractedFolders())
            {
                Debug.LogError("Invalid structure. Import process stopped.");
                unzippingPanel.SetActive(false);
                CleanupTempFolderOnly();
                return;
            }

            Debug.Log("Valid structure found. Proceeding to process files...");
            ProcessExtractedFiles();
        }
        catch (System.Exception ex)
        {
            unzippingPanel.SetActive(false); // hide if error occurs
            Debug.LogError("Error extracting ZIP file: " + ex.Message);
            CleanupTempFolderOnly();
        }
    }


    /// <summary>
    /// Processes extracted files by renaming and consolidating playlists.
    /// </summary>
    private void ProcessExtractedFiles()
    {
        Debug.Log("Processing extracted files...");

        // The highest plID is read once, before any track is moved, and passed into the callback
        // so all new playlists are numbered from the same starting point.
        int highestPlID = GetHighestPlID();

        StartCoroutine(ProcessTrackFoldersCoroutine((Dictionary<string, string> renamedTracks) =>
        {
            // Playlists are written only after every track folder has been moved, because they
            // need the final folder names. Cleanup runs last, since it deletes the extracted
            // playlist files and then reloads the scene.
            ProcessPlaylistFiles(renamedTracks, highestPlID);
            CleanupTempFolder();
        }));
    }

    /// <summary>
    /// Processes and renames playlists from the imported ZIP, then moves them to the Playlists folder.
    /// Dynamically assigns unique plIDs and ensures all track file paths are updated to match track folder names.
    /// </summary>
    private void ProcessPlaylistFiles(Dictionary<string, string> renamedTracks, int highestPlID)
    {
        // These folder names must match the ones checked in ValidateExtractedFolders.
        string sourcePlaylistsFolder = Path.Combine(tempImportFolder, "DO NOT REMOVE - Playlists");
        string targetPlaylistsFolder = Path.Combine(Application.persistentDataPath, "Playlists");
        string playlistsFilePath = Path.Combine(targetPlaylistsFolder, "playlists.txt");

        if (!Directory.Exists(sourcePlaylistsFolder))
        {
            Debug.LogWarning("Playlists folder not found in extracted ZIP.");
            return;
        }

        string importedPlaylistsPath = Path.Combine(sourcePlaylistsFolder, "playlists.txt");

        if (!File.Exists(importedPlaylistsPath))
        {
            Debug.LogError("Imported playlists.txt file not found!");
            return;
        }

        string importedPlaylistsJson = File.ReadAllText(importedPlaylistsPath);
        // JsonUtility cannot parse a top-level JSON array, so the bare array in playlists.txt is
        // wrapped in an object whose field name matches PlaylistsWrapper.playlists.
        var importedPlaylists = JsonUtility.FromJson<PlaylistsWrapper>("{\"playlists\":" + importedPlaylistsJson + "}").playlists;

        // Load existing playlists
        List<PlaylistsEntry> existingPlaylists = new List<PlaylistsEntry>();
        if (File.Exists(playlistsFilePath))
        {
            string existingJson = File.ReadAllText(playlistsFilePath);
            existingPlaylists = JsonUtility.FromJson<PlaylistsWrapper>("{\"playlists\":" + existingJson + "}").playlists;
        }

        List<PlaylistsEntry> newPlaylists = new List<PlaylistsEntry>();
        // A new data folder has no Playlists folder yet.
        Directory.CreateDirectory(targetPlaylistsFolder);

        foreach (var playlistEntry in importedPlaylists)
        {
            // New IDs continue after the highest existing plID. If the highest is 7 and three
            // playlists are imported, they get 8, 9 and 10. The ID is taken before the file check
            // below, so a skipped playlist still uses up a number.
            int newPlID = ++highestPlID;
            string newPlaylistName = "(C) " + playlistEntry.playlist;
            // The source file is looked up by the plID from the imported list, not the new one.
            // The file must be named playlist-<old plID>.txt inside the ZIP.
            string importedPlaylistFilePath = Path.Combine(sourcePlaylistsFolder, $"playlist-{playlistEntry.plID}.txt");

            if (!File.Exists(importedPlaylistFilePath))
            {
                Debug.LogError($"Missing playlist file: {importedPlaylistFilePath}");
                continue;
            }

            // Read playlist contents
            string playlistContents = File.ReadAllText(importedPlaylistFilePath);

            // Update track names inside the playlist to match renamed folders
            // Only whole quoted names are replaced, so "Song" is rewritten but "Song Remix" is
            // not touched by the "Song" entry. The keys are the original folder names and the
            // values are the final, sanitized and de-duplicated names. Each name is looked up
            // once, so a new name that equals another track's old name is not rewritten again.
            playlistContents = Regex.Replace(playlistContents, @"""((?:[^""\\]|\\.)*)""", match =>
                renamedTracks.TryGetValue(match.Groups[1].Value, out string newTrackName) ? $"\"{newTrackName}\"" : match.Value); // Ensure JSON format is preserved

            // Save renamed playlist
            string newPlaylistFileName = $"playlist-{newPlID}.txt";
            string newPlaylistFilePath = Path.Combine(targetPlaylistsFolder, newPlaylistFileName);
            File.WriteAllText(newPlaylistFilePath, playlistContents);

            Debug.Log($"Renamed & moved '{playlistEntry.playlist}' -> {newPlaylistFileName}");

            // Create an updated playlist entry
            newPlaylists.Add(new PlaylistsEntry
            {
                playlist = newPlaylistName,
                plID = newPlID,
                time = "0" // Reset time
            });
        }

        // Merge new playlists into existing list
        existingPlaylists.AddRange(newPlaylists);

        // Save updated playlists.txt
        string updatedPlaylistsJson = JsonUtility.ToJson(new PlaylistsWrapper { playlists = existingPlaylists });

        // Manually format JSON like the original file (remove extra object wrapping)
        updatedPlaylistsJson = updatedPlaylistsJson.Substring(13, updatedPlaylistsJson.Length - 14);

        // JsonUtility.ToJson yields {"playlists":[...]}, and the prefix {"playlists": is 13
        // characters. Substring(13, Length - 14) strips that prefix and the closing brace, so the
        // file keeps the bare array form the loaders expect. For example, {"playlists":[]} (16
        // chars) becomes [] (2 chars).
        File.WriteAllText(playlistsFilePath, updatedPlaylistsJson);
        Debug.Log("Playlists successfully updated with correct names.");
    }

    /// <summary>
    /// Sanitizes a folder name by replacing invalid file name characters and trimming whitespace.
    /// </summary>
    private string SanitizeFolderName(string folderName)
    {
        // Replace invalid path characters
        return Path.GetInvalidFileNameChars()
            .Aggregate(folderName, (current, c) => current.Replace(c.ToString(), "_"))
            .Trim();
    }

     private IEnumerator ProcessTrackFoldersCoroutine(System.Action<Dictionary<string, string>> onComplete)
    {
        string sourceTracksFolder = Path.Combine(tempImportFolder, "Tracks Go In Here");
        string targetTracksFolder = Application.persistentDataPath;
        Dictionary<string, string> renamedTracks = new Dictionary<string, string>();

        // Set initial UI state
        if (importProgressBar != null)
        {
            importProgressBar.fillAmount = 0f;
        }
        if (importProgressText != null)
        {
            importProgressText.text = "Preparing import...";
        }
        yield return null;

        if (!Directory.Exists(sourceTracksFolder))
        {
            Debug.LogWarning("Tracks folder does not exist in the extracted ZIP.");
            if (importProgressText != null)
            {
                importProgressText.text = "No tracks found to import.";
            }
            onComplete?.Invoke(renamedTracks);
            yield break;
        }

        string[] trackFolders = Directory.GetDirectories(sourceTracksFolder);
        int totalTracks = trackFolders.Length;
        int importedTracks = 0;

        // This early exit also keeps the progress division below from dividing by zero.
        if (totalTracks == 0)
        {
            if (importProgressText != null)
            {
                importProgressText.text = "No tracks found to import.";
            }
            onComplete?.Invoke(renamedTracks);
            yield break;
        }
        
        foreach (string trackFolder in trackFolders)
        {
            string originalName = Path.GetFileName(trackFolder);
            string sanitizedName = SanitizeFolderName(originalName);

            string targetPath = Path.Combine(targetTracksFolder, sanitizedName);

            // Update text before processing this folder
            if (importProgressText != null)
            {
                importProgressText.text = $"Importing {importedTracks + 1} of {totalTracks}\n{originalName}";
            }
            // The text shown before the move is split from the move by a frame so it can render.
            // Without the yield, only the post-move text would ever appear.
            yield return null; // Wait a frame for text to update

            // Uniqueness is checked against the library root (persistentDataPath), where track
            // folders live next to other app folders such as Playlists.
            targetPath = GetUniqueFolderName(targetPath);

            try
            {
                Directory.Move(trackFolder, targetPath);
                Debug.Log($"Moved track folder: {originalName} -> {Path.GetFileName(targetPath)}");

                // Only folders that actually moved are recorded. A track whose move failed keeps
                // its old name inside the imported playlists.
                renamedTracks[originalName] = Path.GetFileName(targetPath);
            }
            catch (IOException ex)
            {
                Debug.LogError($"Error moving track folder {originalName}: {ex.Message}");
            }

            importedTracks++;
            // Progress is the fraction of folders attempted, failed moves included. After 3 of 4
            // folders the bar is at 0.75.
            float progress = (float)importedTracks / totalTracks;
            if (importProgressBar != null)
            {
                importProgressBar.fillAmount = progress;
            }
            if (importProgressText != null)
            {
                importProgressText.text = $"Imported {importedTracks} of {totalTracks}\n{originalName}";
            }
            yield return null; // Wait a frame for the text and bar to update
        }

        // after import is complete
        if (importProgressBar != null)
        {
            importProgressBar.fillAmount = 1f;
        }
        if (importProgressText != null)
        {
            importProgressText.text = "Import complete";
        }
        yield return null;

        onComplete?.Invoke(renamedTracks);
    }

    /// <summary>
    /// Ensures folder names do not conflict by appending a number suffix if needed.
    /// </summary>
    private string GetUniqueFolderName(string folderPath)
    {
        string baseFolderPath = folderPath;
        int counter = 2;
        
        while (Directory.Exists(folderPath))
        {
            // The numbering starts at 2 and counts up until a free path is found. "Song" becomes
            // "Song 2", then "Song 3" if "Song 2" is also taken.
            folderPath = $"{baseFolderPath} {counter}";
            counter++;
        }
        
        return folderPath;
    }

    /// <summary>
    /// Validates that the extracted ZIP contains required folders before proceeding.
    /// </summary>
    private bool ValidateExtractedFolders()
    {
        string playlistsFolderPath = Path.Combine(tempImportFolder, "DO NOT REMOVE - Playlists");
        string tracksFolderPath = Path.Combine(tempImportFolder, "Tracks Go In Here");

        if (!Directory.Exists(playlistsFolderPath))
        {
            Debug.LogError("Missing 'DO NOT REMOVE - Playlists' folder in the extracted ZIP.");
            return false;
        }

        if (!Directory.Exists(tracksFolderPath))
        {
            Debug.LogError("Missing 'Tracks Go In Here' folder in the extracted ZIP.");
            return false;
        }

        Debug.Log("Extracted ZIP contains the expected folder structure.");
        return true;
    }
    // Helper class to match JSON structure
    [System.Serializable]
    private class PlayListWrapper
    {
        public PlayListEntry[] entries;
    }

    [System.Serializable]
    private class PlayListEntry
    {
        public string playlist;
        public int plID;
        public string time;
    }

    /// <summary>
    /// Reads the highest plID from the playlists.txt file in persistentDataPath/Playlists/.
    /// If the file doesn't exist, returns 0.
    /// </summary>
    private int GetHighestPlID()
    {
        string playlistsFilePath = Path.Combine(Application.persistentDataPath, "Playlists", "playlists.txt");

        if (!File.Exists(playlistsFilePath))
        {
            Debug.LogWarning("No playlists.txt file found. Starting from PLID 0.");
            return 0; // Default starting point if the file doesn't exist
        }

        try
        {
            string jsonData = File.ReadAllText(playlistsFilePath);
            // Same wrapping trick as the import path, but the key must be "entries" here to match
            // PlayListWrapper's field. Any parse error falls through to the catch and returns 0.
            PlayListEntry[] playlists = JsonUtility.FromJson<PlayListWrapper>("{\"entries\":" + jsonData + "}").entries;

            int highestPlID = 0;

            foreach (var entry in playlists)
            {
                if (entry.plID > highestPlID)
                    highestPlID = entry.plID;
            }

            Debug.Log($"Highest plID found: {highestPlID}");
            return highestPlID;
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error reading playlists.txt: " + ex.Message);
            return 0; // Fallback in case of error
        }
    }

    /// <summary>
    /// Deletes the temporary import folder.
    /// </summary>
    private void CleanupTempFolder()
    {
        try
        {
            if (Directory.Exists(tempImportFolder))
            {
                Directory.Delete(tempImportFolder, true);
                Debug.Log("Deleted temp import folder: " + tempImportFolder);

                // Reload the scene after cleanup
                SceneManager.LoadScene("tracks");
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Error deleting temp folder: " + ex.Message);
        }
    }

    /// <summary>
    /// Generates a random alphanumeric string of a given length.
    /// </summary>
    private string GenerateRandomString(int length)
    {
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        char[] result = new char[length];
        // A new Random is seeded per call. That is enough here, since the method runs once per
        // import.
        System.Random rand = new System.Random();

        for (int i = 0; i < length; i++)
        {
            result[i] = chars[rand.Next(chars.Length)];
        }

        return new string(result);
    }
}
