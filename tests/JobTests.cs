/*
 * Runs Program.Main end to end, feeding each session through redirected standard input and
 * collecting what it prints. The runs work over a temporary data folder holding two track folders
 * and one playlist. The constructor builds that folder and Dispose deletes it. Run swaps
 * Console.In and Console.Out around a single Main call and restores them even if Main throws.
 * Answers to the file dialogs are just further input lines, so the sessions mix commands with
 * paths, or with blank lines that cancel. Parallel runs are switched off because the console, the
 * static scene and the data path are shared by the whole process.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each job through the start, on typed lines over a data folder made here.
/// </summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own root and a fresh copy
    /// of the data.
    /// </summary>
    private readonly string root = Directory.CreateTempSubdirectory().FullName;
    private string Data => Path.Combine(root, "data");

    public JobTests()
    {
        Directory.CreateDirectory(Path.Combine(Data, "Song A", "stems"));
        Directory.CreateDirectory(Path.Combine(Data, "Song B"));
        Directory.CreateDirectory(Path.Combine(Data, "Playlists"));
        File.WriteAllText(Path.Combine(Data, "Song A", "stems", "kick.wav"), "kick");
        File.WriteAllText(Path.Combine(Data, "Song B", "take.wav"), "take");
        // The index names one playlist, "Gig", with plID 3, and playlist-3.txt holds its tracks;
        // imports into this folder are expected to give the next id, 4.
        File.WriteAllText(Path.Combine(Data, "Playlists", "playlists.txt"), "[{\"playlist\":\"Gig\",\"plID\":3,\"time\":\"9\"}]");
        File.WriteAllText(Path.Combine(Data, "Playlists", "playlist-3.txt"), "{\"tracks\":[\"Song A\",\"Song B\"]}");
    }

    public void Dispose() => Directory.Delete(root, true);

    private static string Run(string dataFolder, params string[] lines)
    {
        TextReader oldIn = Console.In;
        TextWriter oldOut = Console.Out;
        StringWriter output = new StringWriter();
        // The closing newline lets the last line be read; after it ReadLine returns null and the
        // loop in Main ends.
        Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
        Console.SetOut(output);

        try
        {
            Program.Main(new[] { dataFolder });
        }
        finally
        {
            Console.SetIn(oldIn);
            Console.SetOut(oldOut);
        }

        return output.ToString();
    }

    private static string[] Entries(string zip)
    {
        using ZipArchive archive = ZipFile.OpenRead(zip);
        return archive.Entries.Select(e => e.FullName).ToArray();
    }

    private string ExportAll()
    {
        string zip = Path.Combine(root, "all.zip");
        // "all" and "playlists" each flip their toggle on, and the path after "zip" answers the
        // save dialog.
        Run(Data, "export", "all", "playlists", "zip", zip);
        return zip;
    }

    [Fact]
    public void ExportsAllTracksAndPlaylistsToTheChosenZip()
    {
        string[] entries = Entries(ExportAll());

        Assert.Contains("Tracks Go In Here/Song A/stems/kick.wav", entries);
        Assert.Contains("Tracks Go In Here/Song B/take.wav", entries);
        Assert.Contains("DO NOT REMOVE - Playlists/playlist-3.txt", entries);
        // No zip file is left behind in the data folder.
        Assert.Empty(Directory.GetFiles(Data, "*.zip"));
    }

    [Fact]
    public void ExportsOneTrackWithoutPlaylistsAndKeepsNothingWhenCancelled()
    {
        string zip = Path.Combine(root, "one.zip");
        // One session: track 1 alone is zipped to the chosen path, then a second export with all
        // tracks is cancelled by the empty answer to the save dialog.
        string output = Run(Data, "export", "track 1", "zip", zip, "export", "all", "zip", "");
        // The listing order comes from the folder enumeration, so the test reads the first name
        // rather than assuming it; both names are six characters long.
        string first = output.Split('\n').First(l => l.StartsWith("1. ")).Substring(3, 6);

        Assert.Contains($"selected: {first}", output);
        // Apart from the chosen track, the archive holds only the two folders and the playlists
        // index, which is written as an empty array because playlists were off.
        Assert.Equal(new[] { "Tracks Go In Here/", "DO NOT REMOVE - Playlists/", "DO NOT REMOVE - Playlists/playlists.txt" },
            Entries(zip).Where(e => !e.Contains(first)));
        using (ZipArchive archive = ZipFile.OpenRead(zip))
            Assert.Equal("[]", new StreamReader(archive.GetEntry("DO NOT REMOVE - Playlists/playlists.txt").Open()).ReadToEnd());
        Assert.Contains("Save cancelled by user.", output);
        Assert.Empty(Directory.GetFiles(Data, "*.zip"));
    }

    [Fact]
    public void ImportRenamesClashingTracksAndMergesPlaylists()
    {
        // The archive's tracks clash with Song A and Song B already in the folder, so they arrive
        // as "Song A 2" and "Song B 2", and the playlist arrives as "(C) Gig" with id 4 and time
        // reset to "0".
        string output = Run(Data, "import", ExportAll());

        Assert.True(File.Exists(Path.Combine(Data, "Song A 2", "stems", "kick.wav")));
        Assert.Equal("{\"tracks\":[\"Song A 2\",\"Song B 2\"]}", File.ReadAllText(Path.Combine(Data, "Playlists", "playlist-4.txt")));
        Assert.Contains("{\"playlist\":\"(C) Gig\",\"plID\":4,\"time\":\"0\"}", File.ReadAllText(Path.Combine(Data, "Playlists", "playlists.txt")));
        // The temporary extraction folder is removed after the import.
        Assert.Empty(Directory.GetDirectories(Data, "import_*"));
        Assert.Contains("Loading scene: tracks", output);
    }

    [Fact]
    public void ImportPointsEachPlaylistEntryAtItsOwnTrack()
    {
        string source = Path.Combine(root, "numbered");
        string zip = Path.Combine(root, "numbered.zip");
        // Some incoming names already carry numbers, so a renamed track can clash again with
        // another incoming one; each playlist entry must still lead to the folder whose from.txt
        // holds its original name.
        string[] names = { "Song A", "Song A 2", "Song A 3", "Song B", "Song B 2", "Song B 3" };
        foreach (string name in names)
        {
            Directory.CreateDirectory(Path.Combine(source, "Tracks Go In Here", name));
            File.WriteAllText(Path.Combine(source, "Tracks Go In Here", name, "from.txt"), name);
        }
        Directory.CreateDirectory(Path.Combine(source, "DO NOT REMOVE - Playlists"));
        File.WriteAllText(Path.Combine(source, "DO NOT REMOVE - Playlists", "playlists.txt"), "[{\"playlist\":\"Mix\",\"plID\":1,\"time\":\"0\"}]");
        File.WriteAllText(Path.Combine(source, "DO NOT REMOVE - Playlists", "playlist-1.txt"), "{\"tracks\":[\"" + string.Join("\",\"", names) + "\"]}");
        ZipFile.CreateFromDirectory(source, zip);

        Run(Data, "import", zip);

        // Splitting on quotes leaves the quoted strings at odd indices; the first is the key
        // "tracks", so it is skipped.
        string[] tracks = File.ReadAllText(Path.Combine(Data, "Playlists", "playlist-4.txt")).Split('"').Where((_, i) => i % 2 == 1).Skip(1).ToArray();
        Assert.Equal(names, tracks.Select(track => File.ReadAllText(Path.Combine(Data, track, "from.txt"))));
    }

    [Fact]
    public void ImportIntoANewDataFolderCreatesItsPlaylists()
    {
        string fresh = Path.Combine(root, "fresh");
        // The target folder does not exist yet, so Main creates it and the imported playlist
        // becomes the first, with id 1.
        Run(fresh, "import", ExportAll());

        Assert.True(File.Exists(Path.Combine(fresh, "Song B", "take.wav")));
        Assert.Equal("[{\"playlist\":\"(C) Gig\",\"plID\":1,\"time\":\"0\"}]", File.ReadAllText(Path.Combine(fresh, "Playlists", "playlists.txt")));
    }

    [Fact]
    public void ImportOfAZipWithoutTracksFolderOrCancelledChangesNothing()
    {
        string zip = Path.Combine(root, "bad.zip");
        using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            archive.CreateEntry("DO NOT REMOVE - Playlists/playlists.txt");
        string[] before = Directory.GetFileSystemEntries(Data);

        // The first import gets an archive with no tracks folder, and the second is cancelled with
        // an empty line.
        string output = Run(Data, "import", zip, "import", "");

        Assert.Contains("Error: Missing 'Tracks Go In Here' folder in the extracted ZIP.", output);
        Assert.Contains("No file selected.", output);
        // Neither import may add or leave anything in the data folder.
        Assert.Equal(before.OrderBy(e => e), Directory.GetFileSystemEntries(Data).OrderBy(e => e));
    }

    [Fact]
    public void ShowsTheBarCount()
    {
        Assert.Contains("4 bars", Run(Data, "bars 4"));
    }

    [Fact]
    public void DrumSwingsOffbeatsOverRoundRobinSourcesAndStopsThemAll()
    {
        // The printed source numbers run 1, 2, 3, 1, so the hits rotate over the drum's three
        // sources.
        string output = Run(Data, "hit 1 0 0.25", "hit 1 1 0.25", "hit 2", "hit 3", "stop");

        Assert.Contains("drum source 1 plays kick at 1 pitch 1", output);
        Assert.Contains("drum source 2 plays kick at 1.0625 pitch 1", output);
        Assert.Contains("drum source 3 plays kick at 2 pitch 1", output);
        Assert.Contains("drum source 1 plays kick at 3 pitch 1", output);
        Assert.Contains("drum source 2 stops", output);
        Assert.Contains("drum source 3 stops", output);
    }

    [Fact]
    public void PlaylistTakesTracksAndSendsItemsBack()
    {
        // The item dropped on the playlist comes back to the library, while the track stays in the
        // playlist.
        string output = Run(Data, "drop item", "drop track");

        Assert.Contains("item is in library at 0", output);
        Assert.Contains("track is in playlist at 0", output);
    }

    [Fact]
    public void ShroudHidesTheSceneButtonsUntilItIsLifted()
    {
        // The first shroud command hides both buttons and the second shows them again, in button
        // order.
        string[] output = Run(Data, "shroud", "shroud").Split('\n');

        Assert.Equal(new[] { "tracks button: hidden", "settings button: hidden", "tracks button: shown", "settings button: shown" }, output.Where(line => line.Contains(" button: ")));
    }

    [Fact]
    public void PresentListPanelCloses()
    {
        Assert.Contains("present-list panel open: False", Run(Data, "present"));
    }
}
