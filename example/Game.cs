// The start: it does the engine's part and no more. It builds the scene in code (the engine would
// load it from a scene file), then runs frames at 60 a second and plays the player's commands from
// standard input, printing what the screen shows after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Colorful;
using DG.DeAudio;
using DG.OBSARIX;
using DG.OBSARIX.Components;
using DG.OBSARIX.Data;
using DG.OBSARIX.DialogueSystem;
using DG.OBSARIX.Enums;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Stands in for the engine. Build wires the scene, Run advances frames, Command turns a text
    /// command into input or a button press, and Screen prints what is visible. The static fields
    /// hold the objects Build creates, so Command and Screen can reach them later.
    /// </summary>
    public static class Game
    {
        public const string Commands = "commands: click, space, new, continue, back, choice N, quit";

        public static MainMenuScreen mainMenu;
        public static GameplayMenu gameplayMenu;
        public static DialogueIntroScreen introScreen;
        public static DialogueManager dialogueManager;
        public static SpriteRenderer female, male;
        public static PhotoFilter photoFilter;
        /// <summary>
        /// These are the prop transforms made in BuildWorld. Store shows or hides them by object
        /// name, so they must exist before any snapshot is stored.
        /// </summary>
        static readonly List<Transform> _props = new List<Transform>();

        public static void Main()
        {
            // The invariant culture makes numbers print with a dot whatever the machine's locale.
            // That keeps the printed positions and volumes the same everywhere.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Console.WriteLine(Commands);
            Build();
            // 3 seconds is 180 frames of 1/60 s. They run before the first print, so startup work
            // and tweens have advanced first.
            Run(3);
            Console.Write("-- start --\n" + Screen());
            string line;
            // The loop stops at end of input (ReadLine gives null) or when Command returns false
            // for quit. The quit line gets no printout.
            while ((line = Console.ReadLine()) != null && Command(line)) {
                Run(3);
                Console.Write("-- " + line + " --\n" + Screen());
            }
        }

        /// <summary>Builds the scene as the engine would load it, and switches it on.</summary>
        public static void Build()
        {
            // The world comes first because each Store call below arranges the actors, props and
            // camera filter it creates.
            BuildWorld();

            var root = new GameObject("Scene");
            // The root stays inactive while components are added and wired, and is switched on
            // only at the end. As in Unity, the behaviours' Awake then sees every field already
            // set.
            root.SetActive(false);
            var canvas = new GameObject("Canvas", typeof(RectTransform));
            canvas.transform.SetParent(root.transform);

            mainMenu = Add<MainMenuScreen>("MainMenuScreen", canvas.transform);
            mainMenu.btNew = Add<Button>("New", mainMenu);
            mainMenu.btContinue = Add<Button>("Continue", mainMenu);
            mainMenu.btContinue.gameObject.AddComponent<CanvasGroup>();
            mainMenu.txtVersion = Add<TextMeshProUGUI>("Version", mainMenu);
            gameplayMenu = Add<GameplayMenu>("GameplayMenu", canvas.transform);
            gameplayMenu.btBack = Add<Button>("Back", gameplayMenu);
            introScreen = Add<DialogueIntroScreen>("DialogueIntroScreen", canvas.transform);
            introScreen.txtTitle = Add<TextMeshProUGUI>("Title", introScreen);
            introScreen.txtSubtitle = Add<TextMeshProUGUI>("Subtitle", introScreen);
            UIManager uiManager = Add<UIManager>("UIManager", canvas.transform);
            uiManager.activateTheseOnStartup = new[] { mainMenu.gameObject, gameplayMenu.gameObject, introScreen.gameObject };
            // Every screen starts inactive. Switching them on is left to UIManager through the
            // list just given to it.
            foreach (GameObject screen in uiManager.activateTheseOnStartup) screen.SetActive(false);

            dialogueManager = Add<DialogueManager>("DialogueManager", canvas.transform);
            dialogueManager.femaleTxtColor = new Color(0.2f, 0.1f, 0.1f);
            dialogueManager.maleTxtColor = new Color(0.1f, 0.1f, 0.2f);
            // Both prefabs are children of dialogueManager, 300 wide. The balloon sits at (0,0)
            // and is 80 high; the choice sits at (40,-200) and is 40 high.
            dialogueManager.balloonPrefab = AddBalloon<Balloon>("Balloon", new Vector2(0, 0), 80);
            dialogueManager.choicePrefab = AddBalloon<Choice>("Choice", new Vector2(40, -200), 40);

            Add<TheApp>("TheApp", root.transform);
            Add<AudioManager>("AudioManager", root.transform);
            TheScene scene = Add<TheScene>("TheScene", root.transform);
            // Each Store call rearranges the world before storing it. After these four calls the
            // world is left as the ending arranged it until a snapshot is loaded. The fall
            // snapshot has a null guid and lives in its own field.
            scene.mainMenuSnapshot = Store("menu", SceneType.Menu, MusicType.Ambient, true, new Vector3(-2, 0, 0), new Vector3(2, 0, 0), 0, "House", "Mill");
            // This is the first entry in sceneSnapshots, so Restart starts a new game at "bridge".
            scene.sceneSnapshots.Add(Store("bridge", SceneType.Dialogue, MusicType.Melancholic, true, new Vector3(-3, -1, 0), new Vector3(1, -1, 0), 0, "House", "Well", "Bird"));
            scene.fallSnapshot = Store(null, SceneType.Dialogue, MusicType.Melancholic, true, new Vector3(-3, -1, 0), new Vector3(1, -4, 0), 0.5f, "House", "Well", "Cart");
            // A null male position hides that actor in the ending; density 0.3 turns the photo
            // filter on.
            scene.sceneSnapshots.Add(Store("ending", SceneType.Ending, MusicType.Chamber, false, new Vector3(0, 0, 0), null, 0.3f, "Mill", "Cart"));

            root.SetActive(true);
        }

        static void BuildWorld()
        {
            Transform world = new GameObject("World").transform;
            Transform actors = Add<Transform>("Actors", world, "Actors");
            female = Add<SpriteRenderer>("Mara", actors, "ActorFemale");
            male = Add<SpriteRenderer>("Tomas", actors, "ActorMale");
            Transform town = Add<Transform>("Town", world, "Town");
            Transform extras = Add<Transform>("Extras", world, "Extras");
            // Store matches shownProps against these object names, so a prop must be named exactly
            // as passed there.
            foreach (string name in new[] { "House", "Well", "Mill" }) _props.Add(Add<Transform>(name, town));
            foreach (string name in new[] { "Bird", "Cart" }) _props.Add(Add<Transform>(name, extras));
            Add<HueSaturationValue>("BackgroundCamera", world, "BackgroundCamera");
            photoFilter = Add<PhotoFilter>("MainCamera", world, "MainCamera");
            photoFilter.gameObject.AddComponent<HueFocus>();
            photoFilter.gameObject.AddComponent<HueSaturationValue>();
            photoFilter.gameObject.AddComponent<GradientRamp>();
        }

        /// <summary>Arranges the world (a null position hides an actor) and stores it as a snapshot.</summary>
        static SceneSnapshot Store(string guid, SceneType type, MusicType music, bool wind, Vector3? femalePos, Vector3? malePos, float photoDensity, params string[] shownProps)
        {
            // Each pair is a renderer and its position. A null position deactivates the actor and
            // still moves it to (0,0,0). For example, the ending's null malePos hides the male
            // actor and zeroes its position.
            foreach (var actor in new[] { (female, femalePos), (male, malePos) }) {
                actor.Item1.gameObject.SetActive(actor.Item2 != null);
                actor.Item1.transform.position = actor.Item2 ?? new Vector3();
            }
            // A prop is shown only if its name is in shownProps. For "bridge", House, Well and
            // Bird show while Mill and Cart hide. Names that match no prop are ignored.
            foreach (Transform prop in _props) prop.gameObject.SetActive(Array.IndexOf(shownProps, prop.gameObject.name) >= 0);
            // Density 0 switches the filter off. The fall snapshot's 0.5 turns it on at that
            // density.
            photoFilter.enabled = photoDensity > 0;
            photoFilter.Density = photoDensity;
            var snapshot = new SceneSnapshot { sceneType = type, musicType = music, hasWind = wind };
            snapshot.dialogueReference.dialogueGuid = guid;
            // This runs only after the world has been arranged above, so the arrangement is in
            // place when the snapshot is stored.
            SceneSnapshot.StoreSnapshot(snapshot);
            return snapshot;
        }

        /// <summary>
        /// Builds a balloon under dialogueManager, with a background image, a 24 by 24 pointer at
        /// (10,0) and a text child. The parent is UI, so every child gets a RectTransform.
        /// </summary>
        static T AddBalloon<T>(string name, Vector2 anchoredPosition, float height) where T : Balloon
        {
            T balloon = Add<T>(name, dialogueManager);
            RectTransform rt = balloon.GetComponent<RectTransform>();
            rt.anchoredPosition = anchoredPosition;
            rt.sizeDelta = new Vector2(300, height);
            balloon.bg = Add<Image>("Bg", balloon);
            balloon.pointer = Add<Image>("Pointer", balloon);
            balloon.pointer.GetComponent<RectTransform>().anchoredPosition = new Vector2(10, 0);
            balloon.pointer.GetComponent<RectTransform>().sizeDelta = new Vector2(24, 24);
            balloon.txt = Add<TextMeshProUGUI>("Text", balloon);
            return balloon;
        }

        /// <summary>A new object under parent (a UI object under a UI parent) with a T on it.</summary>
        static T Add<T>(string name, Component parent, string tag = "Untagged") where T : Component
        {
            // A child of a RectTransform parent is made with a RectTransform. AddBalloon's
            // GetComponent<RectTransform> calls rely on this. Everything under the Canvas, which
            // itself has one, becomes UI.
            var go = parent.transform is RectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.tag = tag;
            // Passing false keeps local values, so positions set afterwards are relative to the
            // parent.
            go.transform.SetParent(parent.transform, false);
            // The existing component is returned when there is one. So Add<Transform>, as
            // BuildWorld uses it, gives the object's own transform instead of adding a second.
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        public static void Run(float seconds)
        {
            // seconds*60 frames run, each 1/60 s. Run(3) gives 180 frames; a fraction rounds up,
            // so 0.51 s gives 31 frames (30.6 rounded up).
            for (int i = 0; i < seconds * 60; i++) Time.RunFrame(1 / 60f);
        }

        /// <summary>Plays one command; false for quit.</summary>
        public static bool Command(string line)
        {
            // Empty entries are dropped, so extra spaces do not matter. An empty line has no words
            // and falls to the default, which reprints the command list.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int index;
            switch (words.Length > 0 ? words[0] : "") {
            case "click": Input.Release(KeyCode.Mouse0); break;
            case "space": Input.Release(KeyCode.Space); break;
            case "new": mainMenu.btNew.Press(); break;
            case "continue": mainMenu.btContinue.Press(); break;
            case "back": gameplayMenu.btBack.Press(); break;
            // Without a number after it, or with a number that does not parse, "choice" fails the
            // guard and falls to default. Every active choice with that index is pressed; none, if
            // none has it.
            case "choice" when words.Length > 1 && int.TryParse(words[1], out index):
                foreach (Choice choice in Choices()) {
                    if (choice.index == index) choice.GetComponent<Button>().Press();
                }
                break;
            case "quit": return false;
            default: Console.WriteLine(Commands); break;
            }
            return true;
        }

        /// <summary>The choices shown that can still be picked.</summary>
        public static List<Choice> Choices()
        {
            // Only choices whose active flag is set are kept. Choice.Reset sets it, and Choice
            // ignores clicks while it is unset.
            return new List<Choice>(dialogueManager.GetComponentsInChildren<Choice>()).FindAll(c => c.active);
        }

        /// <summary>The balloons shown, choices left out.</summary>
        public static List<Balloon> Balloons()
        {
            // Choice derives from Balloon, so the Balloon search also returns choices. They are
            // filtered out here.
            return new List<Balloon>(dialogueManager.GetComponentsInChildren<Balloon>()).FindAll(b => !(b is Choice));
        }

        /// <summary>The music and wind playing.</summary>
        public static List<AudioSource> Playing()
        {
            var playing = new List<AudioSource>();
            foreach (DeAudioSource source in DeAudioManager.sources) {
                // Sources playing the UI click clip are left out, so button clicks do not show as
                // music or wind.
                if (source.audioSource.isPlaying && source.audioSource.clip != AppSettings.I.uiClick.clip) playing.Add(source.audioSource);
            }
            return playing;
        }

        /// <summary>
        /// The screen lists, in fixed order: the menu, intro card, Back button, balloons, choices,
        /// both actors, then playing audio. A screen appears only while active in the hierarchy.
        /// </summary>
        public static string Screen()
        {
            var screen = new StringBuilder();
            if (mainMenu.gameObject.activeInHierarchy) {
                screen.AppendLine($"menu: {mainMenu.txtVersion.text}, Continue {(mainMenu.btContinue.interactable ? "enabled" : "disabled")}");
            }
            if (introScreen.gameObject.activeInHierarchy) screen.AppendLine($"intro card: {introScreen.txtTitle.text} / {introScreen.txtSubtitle.text}");
            if (gameplayMenu.gameObject.activeInHierarchy) screen.AppendLine("Back button");
            // The "0.#" format keeps at most one decimal, so -200 prints as y=-200 and 12.34 as
            // y=12.3.
            foreach (Balloon balloon in Balloons()) screen.AppendLine($"balloon: \"{balloon.txt.text}\" y={balloon.rt.anchoredPosition.y:0.#}");
            foreach (Choice choice in Choices()) screen.AppendLine($"choice {choice.index}: \"{choice.txt.text}\"");
            foreach (SpriteRenderer actor in new[] { female, male }) {
                // activeSelf is used here, because Store hides an actor by deactivating its own
                // object.
                screen.AppendLine($"actor {actor.gameObject.name}: {(actor.gameObject.activeSelf ? "at " + actor.transform.position : "hidden")}");
            }
            // The "0.##" format gives at most two decimals, so a full volume prints as 1 and half
            // as 0.5.
            foreach (AudioSource source in Playing()) screen.AppendLine($"playing: {source.clip.name} volume {source.volume:0.##}");
            return screen.ToString();
        }
    }
}
