/*
 * Builds a zip export of chosen track folders and playlists from Application.persistentDataPath.
 * GetSongs fills exportingPanel with one listing per track folder and gives each listing this
 * exporter and its folder name, while selectedTrackFolderNames holds the names picked for export.
 * StartZip shows the zipping window and runs StartZipE, which resets the progress display and then
 * runs ExportSelectedE. That sets tempExportZipPath, writes the archive track by track in
 * CreateZipDirectlyE, then asks the user where to save it, copies it there and cleans up.
 * tempExportZipPath must be set before the zip step and is shared until cleanup deletes the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using SFB;
using TMPro;
using UnityEngine.UI;

public class AudioExporter : MonoBehaviour
{
    public Image exportProgressBar;
    public TextMeshProUGUI exportProgressText;

    /// <summary>
    /// Found in OnEnable; StartZip, ExportSelected's error path and SaveZipToUserLocation all use
    /// it without a null check, so it must exist before any export starts.
    /// </summary>
    TracksManager tracksManager;

    /// <summary>
    /// The importer looks for these exact folder names inside the archive, so renaming them
    /// changes the archive layout.
    /// </summary>
    private const string TracksFolderNameInZip = "Tracks Go In Here";
    private const string PlaylistsFolderNameInZip = "DO NOT REMOVE - Playlists";

    /// <summary>
    /// Holds full directory paths, not bare names, of the track folders GetSongs found; each
    /// rebuild resets it to empty first.
    /// </summary>
    public string[] songNames;

    /// <summary>
    /// CreateTempExportRoot sets this to an empty string, and CleanupTempOnly skips deletion when
    /// it is empty.
    /// </summary>
    private string tempExportRoot;
    /// <summary>
    /// Zip written under persistentDataPath: CreateZipDirectlyE writes it, SaveZipToUserLocation
    /// copies it out, and CleanupTemp deletes it.
    /// </summary>
    private string tempExportZipPath;

    public Toggle includePlaylists;
    public Toggle includeAllTracks;

    [Header("UI")]
    public GameObject exportingPanel;

    void OnEnable()
    {
        // Rebuilds the listing each time the component is enabled, so track folders added since
        // the last showing appear.
        GetSongs();

        tracksManager = FindObjectOfType<TracksManager>();
    }

    public void ToogleAllTracks()
    {
        if (exportingPanel == null || includeAllTracks == null)
            return;

        // includeInactive finds toggles on hidden listings too, so they also follow the master
        // toggle.
        Toggle[] toggles = exportingPanel.GetComponentsInChildren<Toggle>(includeInactive: true);

        foreach (Toggle toggle in toggles)
        {
            // GetComponentInParent also checks the toggle's own object; only toggles inside a
            // track listing change, and other toggles in the panel keep their state.
            AddRemoveTrack trackButton = toggle.GetComponentInParent<AddRemoveTrack>();

            if (trackButton == null)
                continue;

            toggle.isOn = includeAllTracks.isOn;
        }
    }

    public void GetSongs()
    {
        if (exportingPanel == null)
            return;

        foreach (Transform child in exportingPanel.transform)
        {
            // Destroy takes effect at the end of the frame, so the old listings still exist until
            // then.
            Destroy(child.gameObject);
        }

        // Selections are dropped along with the listings they belonged to.
        selectedTrackFolderNames.Clear();
        songNames = Array.Empty<string>();

        string projectRoot = Application.persistentDataPath;

        if (!Directory.Exists(projectRoot))
        {
            Debug.LogWarning("Persistent data path missing: " + projectRoot);
            return;
        }

        // Keeps each subfolder of persistentDataPath except Playlists, Unity, il2cpp and names
        // starting with import_ or export_, all compared ignoring case; e.g. "Export_Old" is
        // skipped and "My Song" is kept.
        songNames = Directory.GetDirectories(projectRoot)
            .Where(dir =>
            {
                string name = Path.GetFileName(dir);

                if (name.Equals("Playlists", StringComparison.OrdinalIgnoreCase))
                    return false;

                if (name.Equals("Unity", StringComparison.OrdinalIgnoreCase))
                    return false;

                if (name.Equals("il2cpp", StringComparison.OrdinalIgnoreCase))
                    return false;

                if (name.StartsWith("import_", StringComparison.OrdinalIgnoreCase))
                    return false;

                if (name.StartsWith("export_", StringComparison.OrdinalIgnoreCase))
                    return false;

                return true;
            })
            .ToArray();

        foreach (string songPath in songNames)
        {
            string folderName = Path.GetFileName(songPath);

            // If the prefab is missing, the method returns at the first folder and leaves the
            // panel with no listings.
            GameObject prefab = Resources.Load<GameObject>("exportListing");

            if (prefab == null)
            {
                Debug.LogError("Missing Resources prefab: exportListing");
                return;
            }

            GameObject go = Instantiate(prefab, exportingPanel.transform);

            // A listing without ExportDetails or AddRemoveTrack is still added, only without its
            // name label or its link back to this exporter.
            ExportDetails details = go.GetComponent<ExportDetails>();
            if (details != null && details.trackName != null)
            {
                details.trackName.text = folderName;
            }

            AddRemoveTrack removeTrack = go.GetComponent<AddRemoveTrack>();
            if (removeTrack != null)
            {
                removeTrack.audioExporter = this;
                removeTrack.folderName = folderName;
            }
        }
    }

    public void StartZip()
    {
        tracksManager.zippingFilesWindow.SetActive(true);
        StartCoroutine(StartZipE());
    }

    public IEnumerator StartZipE()
    {
        tracksManager.zippingFilesWindow.SetActive(true);

        if (exportProgressBar != null)
            exportProgressBar.fillAmount = 0f;

        if (exportProgressText != null)
            exportProgressText.text = "Preparing export...";

        // Waiting one frame lets the window and the reset progress draw before the zipping work
        // begins.
        yield return null;

        yield return StartCoroutine(ExportSelectedE());
    }

    /// <summary>
    /// Bare folder names, resolved against persistentDataPath at export time; nothing here removes
    /// duplicates.
    /// </summary>
    public List<string> selectedTrackFolderNames = new List<string>();

    /// <summary>
    /// Runs the whole export in one frame by stepping the zip coroutine with MoveNext instead of
    /// StartCoroutine, so progress updates are not drawn. Any exception is logged, the temp files
    /// are removed and the window is hidden.
    /// </summary>
    public void ExportSelected()
    {
        try
        {
            if (selectedTrackFolderNames == null)
                selectedTrackFolderNames = new List<string>();

            if (includePlaylists == null)
            {
                Debug.LogError("includePlaylists toggle not wired.");
                return;
            }

            CreateTempExportRoot();
            IEnumerator zipping = CreateZipDirectlyE();
            while (zipping.MoveNext()) { }

            SaveZipToUserLocation();
        }
        catch (Exception e)
        {
            Debug.LogError("Export failed: " + e.Message);
            CleanupTemp();
            tracksManager.zippingFilesWindow.SetActive(false);
        }
    }
    private void CreateTempExportRoot()
    {
        tempExportRoot = "";
        // The name has one-second resolution (AudioCue_Export_yyyyMMdd_HHmmss.zip), so two exports
        // in the same second share a path; the zip step deletes any existing file first.
        tempExportZipPath = Path.Combine(
            Application.persistentDataPath,
            "AudioCue_Export_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip"
        );
    }

    /// <summary>
    /// Copies each named folder that exists under persistentDataPath into tracksRoot, renaming on a
    /// clash through GetUniqueFolderName; empty names and missing folders are skipped.
    /// </summary>
    private void CopySelectedTracks(List<string> trackFolderNames, string tracksRoot)
    {
        string projectRoot = Application.persistentDataPath;

        foreach (string folderName in trackFolderNames)
        {
            if (string.IsNullOrEmpty(folderName))
                continue;

            string sourceTrack = Path.Combine(projectRoot, folderName);

            if (!Directory.Exists(sourceTrack))
            {
                Debug.LogWarning("Track folder missing, skipping: " + sourceTrack);
                continue;
            }

            string destinationTrack = Path.Combine(tracksRoot, folderName);
            destinationTrack = GetUniqueFolderName(destinationTrack);

            CopyDirectoryRecursive(sourceTrack, destinationTrack);
        }
    }

    /// <summary>
    /// Writes the same playlist layout as AddPlaylistsToZip, but to a folder on disk: the index
    /// file or "[]", then every playlist-*.txt, overwriting existing copies.
    /// </summary>
    private void CopyAllPlaylists(string playlistsRoot)
    {
        string sourcePlaylists = Path.Combine(Application.persistentDataPath, "Playlists");

        if (!Directory.Exists(sourcePlaylists))
        {
            File.WriteAllText(
                Path.Combine(playlistsRoot, "playlists.txt"),
                "[]"
            );

            Debug.LogWarning("No Playlists folder found. Exporting empty playlists.");
            return;
        }

        string sourcePlaylistIndex = Path.Combine(sourcePlaylists, "playlists.txt");

        if (File.Exists(sourcePlaylistIndex))
        {
            File.Copy(
                sourcePlaylistIndex,
                Path.Combine(playlistsRoot, "playlists.txt"),
                true
            );
        }
        else
        {
            File.WriteAllText(
                Path.Combine(playlistsRoot, "playlists.txt"),
                "[]"
            );
        }

        string[] playlistFiles = Directory.GetFiles(sourcePlaylists, "playlist-*.txt");

        foreach (string sourceFile in playlistFiles)
        {
            string fileName = Path.GetFileName(sourceFile);
            string destinationFile = Path.Combine(playlistsRoot, fileName);

            File.Copy(sourceFile, destinationFile, true);
        }
    }

    /// <summary>
    /// Packs the tempExportRoot folder into tempExportZipPath without compression, placing its
    /// contents at the archive root rather than inside a folder of their own.
    /// </summary>
    private void CreateZipFromTemp()
    {
        if (File.Exists(tempExportZipPath))
        {
            File.Delete(tempExportZipPath);
        }

        ZipFile.CreateFromDirectory(
            tempExportRoot,
            tempExportZipPath,
            CompressionLevel.NoCompression,
            false
        );

        Debug.Log("Export zip created: " + tempExportZipPath);
    }

    private void SaveZipToUserLocation()
    {
        string defaultFileName = Path.GetFileName(tempExportZipPath);

        // The file panel returns an empty string on cancel; cleanup below runs either way.
        string destinationPath = StandaloneFileBrowser.SaveFilePanel(
            "Save AudioCue Export",
            "",
            defaultFileName,
            "zip"
        );

        if (!string.IsNullOrEmpty(destinationPath))
        {
            File.Copy(tempExportZipPath, destinationPath, true);
            Debug.Log("Export saved to: " + destinationPath);
        }
        else
        {
            Debug.Log("Save cancelled by user.");
        }

        // The temp zip is deleted after copying, and both master toggles are reset so the next
        // export starts clear.
        CleanupTemp();
        includePlaylists.isOn = false;
        includeAllTracks.isOn = false;
        tracksManager.DeactivateExportWindow();
    }
    private void OnDisable()
    {
        // Setting isOn fires each toggle's onValueChanged, so any listeners run during disable
        // too.
        includePlaylists.isOn = false;
        includeAllTracks.isOn = false;

        Toggle[] toggles = exportingPanel.GetComponentsInChildren<Toggle>(includeInactive: true);

        foreach (Toggle toggle in toggles)
        {
            AddRemoveTrack trackButton = toggle.GetComponentInParent<AddRemoveTrack>();

            if (trackButton == null)
                continue;

            toggle.isOn = false;
        }
    }


    /// <summary>
    /// Deletes the temp folder and then the temp zip; each failure is only logged, so cleanup does
    /// not throw.
    /// </summary>
    private void CleanupTemp()
    {
        CleanupTempOnly();

        try
        {
            if (!string.IsNullOrEmpty(tempExportZipPath) && File.Exists(tempExportZipPath))
            {
                File.Delete(tempExportZipPath);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Could not delete temp zip: " + e.Message);
        }
    }

    private void CleanupTempOnly()
    {
        try
        {
            if (!string.IsNullOrEmpty(tempExportRoot) && Directory.Exists(tempExportRoot))
            {
                Directory.Delete(tempExportRoot, true);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Could not delete temp export folder: " + e.Message);
        }
    }

    /// <summary>
    /// Copies the files first, then recurses into each subfolder, overwriting existing files; empty
    /// subfolders are still created.
    /// </summary>
    private static void CopyDirectoryRecursive(string sourceDir, string destDir)
    {
        Directory.CreateDirectory(destDir);

        foreach (string file in Directory.GetFiles(sourceDir))
        {
            string destFile = Path.Combine(destDir, Path.GetFileName(file));
            File.Copy(file, destFile, true);
        }

        foreach (string dir in Directory.GetDirectories(sourceDir))
        {
            string destSubDir = Path.Combine(destDir, Path.GetFileName(dir));
            CopyDirectoryRecursive(dir, destSubDir);
        }
    }

    /// <summary>
    /// Appends a counter starting at 2 until the path is free; e.g. if "Song" and "Song 2" exist,
    /// it returns "Song 3".
    /// </summary>
    private static string GetUniqueFolderName(string folderPath)
    {
        string basePath = folderPath;
        int counter = 2;

        while (Directory.Exists(folderPath))
        {
            folderPath = basePath + " " + counter;
            counter++;
        }

        return folderPath;
    }

    /// <summary>
    /// Picks each character from 62 letters and digits using a new System.Random per call; a length
    /// of 0 gives an empty string.
    /// </summary>
    private static string GenerateRandomString(int length)
    {
        const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        char[] stringChars = new char[length];
        System.Random random = new System.Random();

        for (int i = 0; i < length; i++)
        {
            stringChars[i] = chars[random.Next(chars.Length)];
        }

        return new string(stringChars);
    }
    /// <summary>
    /// Adds each existing selected folder under the tracks folder name without any progress
    /// updates.
    /// </summary>
    private void AddSelectedTracksToZip(ZipArchive archive)
    {
        string projectRoot = Application.persistentDataPath;

        foreach (string folderName in selectedTrackFolderNames)
        {
            if (string.IsNullOrEmpty(folderName))
                continue;

            string sourceTrack = Path.Combine(projectRoot, folderName);

            if (!Directory.Exists(sourceTrack))
            {
                Debug.LogWarning("Track folder missing, skipping: " + sourceTrack);
                continue;
            }

            string zipTrackPath = TracksFolderNameInZip + "/" + folderName;
            AddDirectoryToZip(archive, sourceTrack, zipTrackPath);
        }
    }

    /// <summary>
    /// Entry names always use "/" whatever the OS. A file that fails to add is logged and skipped,
    /// so the rest of the export continues; empty subfolders produce no entry.
    /// </summary>
    private void AddDirectoryToZip(ZipArchive archive, string sourceDir, string zipDir)
    {
        foreach (string filePath in Directory.GetFiles(sourceDir))
        {
            string fileName = Path.GetFileName(filePath);
            string entryPath = zipDir + "/" + fileName;

            try
            {
                archive.CreateEntryFromFile(filePath, entryPath, CompressionLevel.Fastest);
                Debug.Log("Added to export: " + entryPath);
            }
            catch (Exception e)
            {
                Debug.LogError("Could not add file to export: " + filePath + " - " + e.Message);
            }
        }

        foreach (string subDir in Directory.GetDirectories(sourceDir))
        {
            string subDirName = Path.GetFileName(subDir);
            string nextZipDir = zipDir + "/" + subDirName;

            AddDirectoryToZip(archive, subDir, nextZipDir);
        }
    }

    /// <summary>
    /// The index entry is added outside any try, so a failure reading it ends the export, while a
    /// failing playlist-*.txt is only logged.
    /// </summary>
    private void AddPlaylistsToZip(ZipArchive archive)
    {
        string sourcePlaylists = Path.Combine(Application.persistentDataPath, "Playlists");

        if (!Directory.Exists(sourcePlaylists))
        {
            AddTextFileToZip(
                archive,
                PlaylistsFolderNameInZip + "/playlists.txt",
                "[]"
            );

            Debug.LogWarning("No Playlists folder found. Exporting empty playlists.");
            return;
        }

        string sourcePlaylistIndex = Path.Combine(sourcePlaylists, "playlists.txt");

        if (File.Exists(sourcePlaylistIndex))
        {
            archive.CreateEntryFromFile(
                sourcePlaylistIndex,
                PlaylistsFolderNameInZip + "/playlists.txt",
                CompressionLevel.Fastest
            );
        }
        else
        {
            AddTextFileToZip(
                archive,
                PlaylistsFolderNameInZip + "/playlists.txt",
                "[]"
            );
        }

        string[] playlistFiles = Directory.GetFiles(sourcePlaylists, "playlist-*.txt");

        foreach (string playlistFile in playlistFiles)
        {
            string fileName = Path.GetFileName(playlistFile);
            string entryPath = PlaylistsFolderNameInZip + "/" + fileName;

            try
            {
                archive.CreateEntryFromFile(playlistFile, entryPath, CompressionLevel.Fastest);
            }
            catch (Exception e)
            {
                Debug.LogError("Could not add playlist file: " + playlistFile + " - " + e.Message);
            }
        }
    }

    /// <summary>
    /// Disposing the writer closes the entry stream, which in Create mode must happen before the
    /// next entry is created.
    /// </summary>
    private void AddTextFileToZip(ZipArchive archive, string entryName, string text)
    {
        ZipArchiveEntry entry = archive.CreateEntry(entryName, CompressionLevel.Fastest);

        using (StreamWriter writer = new StreamWriter(entry.Open()))
        {
            writer.Write(text);
        }
    }
    /// <summary>
    /// A name ending in "/" becomes a directory entry, so both top-level folders appear even when
    /// empty.
    /// </summary>
    private void AddEmptyDirectoryToZip(ZipArchive archive, string entryName)
    {
        archive.CreateEntry(entryName);
    }

    private IEnumerator CreateZipDirectlyE()
    {
        if (File.Exists(tempExportZipPath))
        {
            File.Delete(tempExportZipPath);
        }

        int totalTracks = selectedTrackFolderNames.Count;
        int zippedTracks = 0;

        // Guards the division below: with no selections the loop never runs, and progress is set
        // to 1 at the end anyway.
        if (totalTracks <= 0)
            totalTracks = 1;

        // The file stays open across the per-track yields; disposing the archive at the end of the
        // block writes the zip's directory, so the file is incomplete until then.
        using (FileStream zipStream = new FileStream(tempExportZipPath, FileMode.Create))
        using (ZipArchive archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
        {
            AddEmptyDirectoryToZip(archive, TracksFolderNameInZip + "/");
            AddEmptyDirectoryToZip(archive, PlaylistsFolderNameInZip + "/");

            string sourceRoot = Application.persistentDataPath;

            foreach (string folderName in selectedTrackFolderNames)
            {
                if (string.IsNullOrEmpty(folderName))
                    continue;

                string sourceTrack = Path.Combine(sourceRoot, folderName);

                if (!Directory.Exists(sourceTrack))
                {
                    Debug.LogWarning("Track folder missing, skipping: " + sourceTrack);
                    continue;
                }

                string zipTrackPath = TracksFolderNameInZip + "/" + folderName;

                AddDirectoryToZip(archive, sourceTrack, zipTrackPath);

                zippedTracks++;

                // E.g. 3 selected tracks: after the second one, progress is 2 / 3 ≈ 0.67. Skipped
                // folders don't increase zippedTracks, so the bar can stop short of 1.
                float progress = (float)zippedTracks / totalTracks;

                if (exportProgressBar != null)
                {
                    exportProgressBar.fillAmount = progress;
                }

                // Underscores show as spaces, e.g. "My_Song" displays as "My Song".
                string displayName = folderName.Replace("_", " ");

                if (exportProgressText != null)
                {
                    // The total shown is the full selection count, including any folders that were
                    // skipped.
                    exportProgressText.text ="Zipping " +zippedTracks +" of "+selectedTrackFolderNames.Count +"\n" +displayName;
                }

                yield return null;
            }

            // Without playlists an empty "[]" index is still written, so the playlists folder
            // always holds a playlists.txt.
            if (includePlaylists.isOn)
            {
                AddPlaylistsToZip(archive);
            }
            else
            {
                AddTextFileToZip(
                    archive,
                    PlaylistsFolderNameInZip + "/playlists.txt",
                    "[]"
                );
            }
        }

        // The bar is forced to full here even if some tracks were skipped.
        if (exportProgressBar != null)
            exportProgressBar.fillAmount = 1f;

        if (exportProgressText != null)
            exportProgressText.text = "Export ready!";

        Debug.Log("Export zip created: " + tempExportZipPath);

        yield return null;
    }
    /// <summary>
    /// Coroutine form of ExportSelected that lets progress draw between tracks; unlike
    /// ExportSelected, it has no try/catch.
    /// </summary>
    public IEnumerator ExportSelectedE()
    {
        if (selectedTrackFolderNames == null)
            selectedTrackFolderNames = new List<string>();

        // Checked before any file is written, because CreateZipDirectlyE reads
        // includePlaylists.isOn after adding the tracks.
        if (includePlaylists == null)
        {
            Debug.LogError("includePlaylists toggle not wired.");
            yield break;
        }

        CreateTempExportRoot();
        // Waits for the zip coroutine to finish, so the archive is closed before
        // SaveZipToUserLocation copies it.
        yield return StartCoroutine(CreateZipDirectlyE());

        SaveZipToUserLocation();
    }
}
