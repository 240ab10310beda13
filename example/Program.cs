/*
 * Stands in for Unity loading a scene and driving it. It points the persistent data path at the
 * folder named by the first argument, then builds each object inactive, wires its fields, and only
 * then activates it, so Awake and OnEnable see the wired values. The export listing is registered
 * as a prefab for the exporter to copy, and the export window stays closed until the export
 * command opens it. After one opening frame, each input line is dispatched to a script call and
 * followed by a frame. The file dialogs of the stubs read from the same standard input, so a
 * command that opens one takes the next line as its answer.
 */
using System;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions.ReorderableList;
using Utilities;

/// <summary>
/// The start: does the engine's part. Builds the scene's objects as Unity would load them, then runs a
/// frame after each command typed on standard input, until "quit" or the end of input.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // The folder is created first so an import into a data folder that does not exist yet
        // still has a place to write; the tests pass such a folder.
        Directory.CreateDirectory(args[0]);
        Application.persistentDataPath = Path.GetFullPath(args[0]);
        // Engine.scene is static, so without this a second call of Main in the same process would
        // still run the first call's objects in every frame.
        Engine.NewScene();

        // The exportListing prefab; it is never activated itself.
        GameObject listing = Build("exportListing");
        // The listing's components are added while it is inactive, so none of them is awoken here;
        // only the copies made by Instantiate are activated.
        listing.AddComponent<Toggle>();
        // Instantiate remaps this reference, so each copy's ExportDetails points at the copy's own
        // text rather than the prefab's.
        listing.AddComponent<ExportDetails>().trackName = listing.AddComponent<TextMeshProUGUI>();
        listing.AddComponent<AddRemoveTrack>();
        Resources.Register("exportListing", listing);

        GameObject exportWindow = Build("export window");
        GameObject zippingWindow = Build("zipping window");
        AudioExporter exporter = exportWindow.AddComponent<AudioExporter>();
        exporter.exportingPanel = Build("listing panel", exportWindow);
        exporter.includePlaylists = Build("include playlists", exportWindow).AddComponent<Toggle>();
        exporter.includeAllTracks = Build("include all tracks", exportWindow).AddComponent<Toggle>();
        // These children are activated one by one because in this engine SetActive does not reach
        // children; the window itself stays inactive, so the exporter's Awake waits for the first
        // export command.
        exporter.exportingPanel.SetActive(true);
        exporter.includePlaylists.gameObject.SetActive(true);
        exporter.includeAllTracks.gameObject.SetActive(true);

        TracksManager tracksManager = Build("tracks manager").AddComponent<TracksManager>();
        tracksManager.zippingFilesWindow = zippingWindow;
        tracksManager.exportWindow = exportWindow;
        // Each script's fields are set before SetActive(true), because activation is what sends
        // Awake and OnEnable.
        tracksManager.gameObject.SetActive(true);

        AudioImporter importer = Build("importer").AddComponent<AudioImporter>();
        importer.unzippingPanel = Build("unzipping panel");
        importer.importProgressText = importer.unzippingPanel.AddComponent<TextMeshProUGUI>();
        importer.gameObject.SetActive(true);

        GameObject barSlider = Build("bar slider");
        Slider slider = barSlider.AddComponent<Slider>();
        BarCount barCount = barSlider.AddComponent<BarCount>();
        barCount.barsNumber = barSlider.AddComponent<TextMeshProUGUI>();
        barSlider.SetActive(true);

        GameObject drumObject = Build("drum");
        // The three sources come before Drum in the component list, and AudioSource labels itself
        // by that order: the first added prints as source 1.
        for (int i = 0; i < 3; i++)
            drumObject.AddComponent<AudioSource>();
        Drum drum = drumObject.AddComponent<Drum>();
        drum.drumSound = new AudioClip { name = "kick" };
        drum.swing = 0.5f;
        drum.humanise = 0f;
        drumObject.SetActive(true);

        ReorderableList library = BuildList("library");
        ReorderableList playlist = BuildList("playlist");
        GameObject item = Build("item", library.gameObject);
        item.AddComponent<PlayListItem>();
        GameObject track = Build("track", library.gameObject);
        track.AddComponent<PlayListTrack>();
        // The drop handler sits on the playlist, the list that receives drops, with tracks allowed
        // in.
        DropHandler dropHandler = playlist.gameObject.AddComponent<DropHandler>();
        dropHandler.allowPlayListTrack = true;
        item.SetActive(true);
        track.SetActive(true);

        GameObject gate = Build("daily gate");
        DailyGate dailyGate = gate.AddComponent<DailyGate>();
        dailyGate.shroud = gate.AddComponent<Image>();
        dailyGate.shroud.enabled = false;
        // Activating the gate sends its Awake, which sets DailyGate.Instance before the button
        // manager below is woken.
        gate.SetActive(true);

        ButtonManager buttonManager = Build("button manager").AddComponent<ButtonManager>();
        buttonManager.sceneButtons = new[]
        {
            Build("tracks button").AddComponent<Button>(),
            Build("settings button").AddComponent<Button>(),
        };
        foreach (Button button in buttonManager.sceneButtons)
            button.gameObject.SetActive(true);
        buttonManager.gameObject.SetActive(true);

        PresentList presentList = Build("present-list panel").AddComponent<PresentList>();
        presentList.gameObject.SetActive(true);

        // This first frame sends Start to every script that is already active; the exporter gets
        // none, since its window is still closed.
        Engine.RunFrame();

        string line;
        // A line is compared after trimming, so " quit " also ends the loop; null means standard
        // input has ended.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Action afterFrame = null;

            // An empty line gives the empty string, which falls through to the unknown-command
            // message.
            switch (words.Length > 0 ? words[0] : "")
            {
                case "export":
                    exportWindow.SetActive(true);
                    PrintListings(exporter);
                    break;
                case "track":
                    // The number is 1-based to match PrintListings. The panel has no Toggle of its
                    // own, so index 0 is the first listing; inactive listings are counted too.
                    Toggle toggle = exporter.exportingPanel.GetComponentsInChildren<Toggle>(true)[int.Parse(words[1]) - 1];
                    // Setting a new value fires onValueChanged, and the listing's AddRemoveTrack
                    // then adds or removes its folder in the exporter's selection.
                    toggle.isOn = !toggle.isOn;
                    PrintListings(exporter);
                    break;
                case "all":
                    exporter.includeAllTracks.isOn = !exporter.includeAllTracks.isOn;
                    exporter.ToogleAllTracks();
                    PrintListings(exporter);
                    break;
                case "playlists":
                    exporter.includePlaylists.isOn = !exporter.includePlaylists.isOn;
                    Console.WriteLine("include playlists: " + (exporter.includePlaylists.isOn ? "on" : "off"));
                    break;
                // StartZip opens the save dialog, which takes the next input line as the target
                // path; an empty line cancels.
                case "zip":
                    exporter.StartZip();
                    break;
                case "import":
                    importer.StartImportProcess();
                    break;
                case "bars":
                    // The invariant culture makes "4.5" parse the same on every machine locale.
                    slider.value = float.Parse(words[1], CultureInfo.InvariantCulture);
                    barCount.ShowNumber();
                    Console.WriteLine(barCount.barsNumber.text);
                    break;
                case "hit":
                    double time = double.Parse(words[1], CultureInfo.InvariantCulture);
                    // The shorter form is used unless there are at least four words. "hit 1 0
                    // 0.25" passes time 1, the integer 0 and 0.25.
                    if (words.Length > 3)
                        drum.PlayScheduled(time, int.Parse(words[2]), double.Parse(words[3], CultureInfo.InvariantCulture));
                    else
                        drum.PlayScheduled(time);
                    break;
                case "stop":
                    drum.StopNow();
                    break;
                case "drop":
                    // Any word other than "item" drags the track.
                    GameObject dragged = words[1] == "item" ? item : track;
                    // The index is read before SetParent, which takes the object out of the
                    // library's children.
                    int fromIndex = dragged.transform.GetSiblingIndex();
                    // The list has already moved the object when it fires the event.
                    dragged.transform.SetParent(playlist.Content);
                    dropHandler.HandleOnElementDropped(new ReorderableListEventStruct
                    {
                        DroppedObject = dragged,
                        FromList = library,
                        FromIndex = fromIndex,
                    });
                    // The parent's name shows where the drop handler left the object: either still
                    // in the playlist or sent back to the library.
                    Console.WriteLine($"{dragged.name} is in {dragged.transform.parent.name} at {dragged.transform.GetSiblingIndex()}");
                    break;
                case "shroud":
                    dailyGate.shroud.enabled = !dailyGate.shroud.enabled;
                    // The buttons are printed only after the frame below, so the output shows what
                    // the frame's scripts made of the toggled shroud.
                    afterFrame = () =>
                    {
                        foreach (Button button in buttonManager.sceneButtons)
                            Console.WriteLine(button.name + ": " + (button.gameObject.activeSelf ? "shown" : "hidden"));
                    };
                    break;
                case "present":
                    presentList.ClosePanel();
                    Console.WriteLine("present-list panel open: " + presentList.gameObject.activeSelf);
                    break;
                default:
                    Console.WriteLine("Unknown command: " + line);
                    break;
            }

            // A frame runs after every line, even an unknown command.
            Engine.RunFrame();
            afterFrame?.Invoke();
        }
    }

    /// <summary>
    /// A new object, inactive until its fields are set, as when Unity loads a scene.
    /// </summary>
    private static GameObject Build(string name, GameObject parent = null)
    {
        GameObject go = new GameObject(name);
        // New objects start active, so this is deactivated before anything else is added;
        // components added later are not awoken until the caller activates the object.
        go.SetActive(false);
        // A null parent leaves the object at the root.
        go.transform.SetParent(parent?.transform);
        return go;
    }

    private static ReorderableList BuildList(string name)
    {
        ReorderableList list = Build(name).AddComponent<ReorderableList>();
        // The list's content is its own transform, so dropped objects become direct children and
        // the printed parent name is the list's name.
        list.Content = list.transform;
        list.gameObject.SetActive(true);
        return list;
    }

    private static void PrintListings(AudioExporter exporter)
    {
        int number = 0;

        foreach (Transform child in exporter.exportingPanel.transform)
        {
            // Each child is expected to be an instantiated listing carrying both a Toggle and an
            // ExportDetails.
            string mark = child.GetComponent<Toggle>().isOn ? "x" : " ";
            Console.WriteLine($"{++number}. {child.GetComponent<ExportDetails>().trackName.text} [{mark}]");
        }

        // The selection is printed in the order the folders were added, for example "selected:
        // Song A".
        Console.WriteLine("selected: " + string.Join(", ", exporter.selectedTrackFolderNames));
    }
}
