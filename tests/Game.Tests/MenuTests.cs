/*
 * Drives the menu scenes, profile files, level resource bar, music choice, small UI helpers and
 * jigsaw puzzle through EngineHost. EngineHost registers scene builders, steps frames and keeps an
 * exceptions list that most tests expect to stay empty. Each test first rebuilds what it needs:
 * scene builders after EngineHost.Reset, a save folder from FreshProfiles, or a level through
 * TestWorld.Load. It then acts and asserts. Reopen drops the profile singleton and its in-memory
 * storage, so the next GetInstance has to rebuild from what earlier calls wrote to disk. That is
 * how the tests check persistence.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using GartaLin;
using GartaLin.Classes;
using GartaLin.Components;
using GartaLin.Services;
using GartaLin.Utils;
using uFrame.Kernel;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Game.Tests.TestWorld;

namespace Game.Tests
{
    /// <summary>
    /// xUnit makes a new instance of this class for each test, so the pieces and fullImage fields
    /// below start empty in every jigsaw test.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// Clearing instance and replacing storage leaves nothing in memory, so the manager
        /// returned here can only hold what reached the save folder, as a new process would.
        /// </summary>
        static UserProfileManager Reopen()
        {
            UserProfileManager.instance = null;
            UserProfileManager.storage = new Hashtable();
            return UserProfileManager.GetInstance();
        }

        // Scenes of the menu flow: init holds the preloader, the other scenes only note their load.
        // The menu's controller comes first, so its load of init waits until the menu is built.
        static List<string> MenuScenes()
        {
            EngineHost.Reset();
            // The returned list is the only record of which plain scenes loaded; tests clear it
            // between actions and compare it in load order.
            var loads = new List<string>();
            EngineHost.RegisterScene("init", () => new GameObject("preloader").AddComponent<PreloaderService>());
            EngineHost.RegisterScene("mainmenu", () =>
            {
                new GameObject("menu").AddComponent<MainMenuController>();
                // Create reads the typed name from nameField, so the window needs it assigned
                // before any test types into it.
                new GameObject("create").AddComponent<UIProfileCreateWindow>().nameField = new GameObject("name").AddComponent<InputField>();
                new GameObject("options").AddComponent<UIOptionsWindow>();
                new GameObject("wallpapers").AddComponent<UIWallpapersWindow>();
                new GameObject("modes").AddComponent<UIModeSelectWindow>();
                // The prompt stays inactive while its text and buttons are added, so its
                // components wake only at SetActive(true), with every field already assigned.
                var prompt = new GameObject("prompt");
                prompt.SetActive(false);
                var window = prompt.AddComponent<UIPromptWindow>();
                window.text = prompt.AddComponent<Text>();
                window.yesButton = new GameObject("yes").AddComponent<Button>();
                window.noButton = new GameObject("no").AddComponent<Button>();
                prompt.SetActive(true);
                // The profile display shares its object with the Text that ProfileText reads.
                new GameObject("profile").AddComponent<Text>().gameObject.AddComponent<UIProfileDisplay>();
            });
            foreach (var scene in new[] { "globalmap", "comics1", "titles" })
            {
                // Each foreach iteration has its own scene variable, so each builder appends its
                // own name when its scene loads.
                EngineHost.RegisterScene(scene, () => loads.Add(scene));
            }
            return loads;
        }

        /// <summary>
        /// Returns the text of the one profile display in the loaded scenes; with no display in the
        /// scene, FindObjectOfType yields null and the call throws.
        /// </summary>
        static string ProfileText()
        {
            return Object.FindObjectOfType<UIProfileDisplay>().GetComponent<Text>().text;
        }

        [Fact]
        public void MainMenuOpensThroughInitWithItsStartRules()
        {
            // The load list isn't needed here, only the registered builders.
            MenuScenes();
            FreshProfiles();
            // Volume starts at 1 and storage holds 0.5, so the 0.5 asserted below can only come
            // from the stored option.
            AudioListener.volume = 1f;
            UserProfileManager.storage["volume"] = 0.5f;

            // No preloader yet: the menu goes to init, whose preloader opens the menu again.
            SceneManager.LoadScene("mainmenu");
            // Three frames cover both scene switches, and the level must end on mainmenu, not
            // init.
            EngineHost.Step(3);
            Assert.Equal("mainmenu", Application.loadedLevelName);
            Assert.NotNull(PreloaderService.instance);
            // With no profile yet, the create window is open and the options window stays closed.
            Assert.True(UIProfileCreateWindow.instance.gameObject.activeSelf);
            Assert.False(UIOptionsWindow.instance.gameObject.activeSelf);
            Assert.Equal(0.5f, AudioListener.volume);
            Assert.Equal("", ProfileText());

            // With a profile the name shows and no window opens; options are read only once, and
            // the language is picked again.
            UserProfileManager.GetInstance().CreateProfile("Anna");
            // If options were applied again on this reload, volume would become 0.2; the assertion
            // below expects it to stay 0.5.
            UserProfileManager.storage["volume"] = 0.2f;
            // With language set to "xx", the assertion below expects TR._ to hand back the key
            // unchanged.
            TranslationsDataBase.language = "xx";
            PreloaderService.instance.LoadScene("mainmenu", false);
            var untranslated = TR._("ui.mainmenu.prompt.sureexit");
            TranslationsDataBase.language = "en";
            TranslationsDataBase.SelectLanguage();
            EngineHost.Step(2);
            Assert.Equal("ui.mainmenu.prompt.sureexit", untranslated);
            Assert.False(UIProfileCreateWindow.instance.gameObject.activeSelf);
            Assert.Equal("Anna", ProfileText());
            Assert.Equal(0.5f, AudioListener.volume);
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void MainMenuButtonsDoTheirPart()
        {
            // This test keeps the load list to see which plain scenes each button opens.
            var loads = MenuScenes();
            FreshProfiles();
            // Starting at init lets its preloader open the menu; after three frames the controller
            // exists and can be found.
            SceneManager.LoadScene("init");
            EngineHost.Step(3);
            var menu = Object.FindObjectOfType<MainMenuController>();

            // Each call opens its own window, and opening one doesn't close the others, so all
            // three are active together.
            menu.Options();
            menu.Wallpapers();
            menu.ChangeDifficulty();
            Assert.True(UIOptionsWindow.instance.gameObject.activeSelf);
            Assert.True(UIWallpapersWindow.instance.gameObject.activeSelf);
            Assert.True(UIModeSelectWindow.instance.gameObject.activeSelf);

            // Exit asks first: "no" keeps the game running, "yes" quits.
            var prompt = UIPromptWindow.instance;
            // Exit shows the prompt with its question instead of quitting; quitRequested turns
            // true only after the yes button's click.
            menu.Exit();
            Assert.True(prompt.gameObject.activeSelf);
            Assert.Equal("Do you really want to quit?", prompt.text.text);
            prompt.noButton.onClick.Invoke();
            Assert.False(prompt.gameObject.activeSelf);
            Assert.False(Application.quitRequested);
            // Exit is called again because the no click closed the prompt.
            menu.Exit();
            prompt.yesButton.onClick.Invoke();
            Assert.True(Application.quitRequested);

            // The first play marks the profile on disk and queues the intro comic after the map.
            menu.LoadLevel();
            // A first play loads globalmap then comics1, recorded in that order after three
            // frames.
            EngineHost.Step(3);
            Assert.Equal(new[] { "globalmap", "comics1" }, loads);
            // Reopen shows the played flag reached the profile's file, not just the profile in
            // memory.
            Assert.True(Reopen().GetCurrentProfile(false).storage.ContainsKey("played"));

            loads.Clear();
            // With played set, a second play loads only globalmap.
            menu.LoadLevel();
            EngineHost.Step(3);
            Assert.Equal(new[] { "globalmap" }, loads);

            loads.Clear();
            // Credits load the titles scene within two frames.
            menu.Credits();
            EngineHost.Step(2);
            Assert.Equal(new[] { "titles" }, loads);
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void MenuWindowsCreateTheProfileAndSaveVolumeAndModeAndSetTheWallpaper()
        {
            MenuScenes();
            FreshProfiles();
            // Init, which the menu's controller asks for, replaces the menu once it is wholly built.
            SceneManager.LoadScene("mainmenu");
            // LoadScene doesn't build the scene at once: no options window exists until the host
            // steps.
            Assert.True(UIOptionsWindow.instance == null);
            EngineHost.Step(3);
            var menu = Object.FindObjectOfType<MainMenuController>();

            // No profile exists, so the create window is open; Create takes the name from
            // nameField, closes the window, and the display then shows the name.
            var create = UIProfileCreateWindow.instance;
            create.nameField.text = "Anna";
            create.Create();
            Assert.False(create.gameObject.activeSelf);
            Assert.Equal("Anna", ProfileText());

            menu.Options();
            // SetVolume applies at once to AudioListener.volume; the reload check below shows it
            // is also stored.
            UIOptionsWindow.instance.SetVolume(0.3f);
            Assert.Equal(0.3f, AudioListener.volume);
            menu.ChangeDifficulty();
            // SelectMode takes the mode as an int and closes the window; the check after reload
            // shows the choice was saved to the profile.
            UIModeSelectWindow.instance.SelectMode((int)eGameMode.EXPERT);
            Assert.False(UIModeSelectWindow.instance.gameObject.activeSelf);

            menu.Wallpapers();
            // SetWallpaper writes console output naming the file; Console.Out is swapped for a
            // StringWriter around that one call and restored before the assertion, so later output
            // goes to the real console again.
            var console = System.Console.Out;
            var log = new StringWriter();
            System.Console.SetOut(log);
            UIWallpapersWindow.instance.SetWallpaper("sunset.jpg");
            System.Console.SetOut(console);
            Assert.Contains("sunset.jpg", log.ToString());

            // What a new process finds.
            AudioListener.volume = 1f;
            // Volume was set back to 1, so the 0.3 below must come from LoadOptions reading saved
            // settings, and the profile must come from files through Reopen.
            var profile = Reopen().GetCurrentProfile(false);
            OptionsManager.LoadOptions();
            Assert.Equal(0.3f, AudioListener.volume);
            Assert.Equal("Anna", profile.name);
            Assert.True(profile.selected);
            Assert.Equal(eGameMode.EXPERT, profile.GetGameMode());
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void ProfilesAreCreatedSelectedFoundRemovedAndLoadedFromDisk()
        {
            // FreshProfiles returns the save folder, which this test uses to check the files
            // directly.
            var dir = FreshProfiles();
            var manager = UserProfileManager.GetInstance();
            // In a fresh folder, no profile is current.
            Assert.Null(manager.GetCurrentProfile(false));
            manager.CreateProfile("Anna");
            manager.CreateProfile("Bob");
            // The lookup by "BOB" finds Bob, so it ignores case, and the reload shows the name
            // kept as typed.
            var bob = manager.GetProfile("BOB");
            manager.SelectProfile(bob);
            bob.SetGameMode(eGameMode.EXPERT);
            bob.SetPuzzleCollected("p1");
            // Settings in the shared storage are written by the same Save as the profiles.
            UserProfileManager.storage["volume"] = 0.25f;
            manager.Save();

            // Reopen reads back all of it: profile order follows creation, along with selection,
            // game mode, collected puzzle and the stored float.
            var loaded = Reopen();
            Assert.Equal(new[] { "Anna", "Bob" }, loaded.profiles.Select(p => p.name));
            Assert.Equal("Bob", loaded.GetCurrentProfile(false).name);
            Assert.Equal(eGameMode.EXPERT, loaded.GetCurrentProfile(false).GetGameMode());
            Assert.True(loaded.GetCurrentProfile(false).IsPuzzleCollected("p1"));
            Assert.Equal(0.25f, UserProfileManager.GetStorageFloat("volume"));

            // The folder name comes from the name alone, so a later run finds it again.
            Assert.True(File.Exists(Path.Combine(dir, "1094663889", "profile.dat")));

            // Index 0 is Anna, created first; removing her deletes her folder and updates the
            // saved name list with no Save call, as the Reopen after it shows.
            loaded.RemoveProfile(0);
            Assert.False(Directory.Exists(Path.Combine(dir, UserProfileManager.GetHash("Anna"))));
            Assert.Equal(new[] { "Bob" }, Reopen().profiles.Select(p => p.name));
        }

        [Fact]
        public void BrokenProfileFilesAreRenewedLeftAloneOrWiped()
        {
            var dir = FreshProfiles();
            // One profile and one setting are saved, so each damage case below starts from valid
            // files.
            UserProfileManager.GetInstance().CreateProfile("Anna");
            UserProfileManager.storage["volume"] = 0.5f;
            UserProfileManager.GetInstance().Save();

            // An unreadable profile gets a fresh one under its name.
            File.WriteAllText(Path.Combine(dir, UserProfileManager.GetHash("Anna"), "profile.dat"), "garbage");
            // Anna's own file is unreadable, but her name is still in the list, so she comes back
            // with empty storage.
            var manager = Reopen();
            Assert.Equal("Anna", manager.profiles.Single().name);
            Assert.Empty(manager.profiles.Single().storage);

            // An unreadable name list is left alone; the settings still load.
            File.WriteAllText(dir + "profiles.dat", "garbage");
            // With garbage in the list file, no profiles load, yet the file stays on disk and the
            // settings still load.
            manager = Reopen();
            Assert.Empty(manager.profiles);
            Assert.True(File.Exists(dir + "profiles.dat"));
            Assert.Equal(0.5f, UserProfileManager.GetStorageFloat("volume"));

            // A name list that reads as something else wipes the whole save folder.
            BinarySerializer.Serialize(dir + "profiles.dat", 42);
            // A list file that holds a serialized int counts as a different case from garbage:
            // afterwards both profiles.dat and settings.dat are gone.
            manager = Reopen();
            Assert.Empty(manager.profiles);
            Assert.False(File.Exists(dir + "settings.dat"));
            Assert.False(File.Exists(dir + "profiles.dat"));
        }

        // The resource bar in a level scene: five slots, the last two being the extra ones.
        static UIResourceManager ResourceBar(string level)
        {
            // Each bar gets a fresh save folder before its level loads.
            FreshProfiles();
            UIResourceManager bar = null;
            // TestWorld.Load runs the builder in the given level; the closure catches the bar so
            // it can be returned.
            TestWorld.Load(() =>
            {
                var go = new GameObject("resources");
                // The bar object stays inactive while its slots and layout objects are set, so
                // UIResourceManager wakes with all of them in place.
                go.SetActive(false);
                // Slots are direct children in order 0 to 4; Slot looks them up by child index, so
                // this order is the slot numbering.
                for (int i = 0; i < 5; i++)
                {
                    var slot = ExampleLevel.Child(go, "slot" + i);
                    ExampleLevel.Child(slot, "Image").AddComponent<Image>();
                    ExampleLevel.Child(slot, "Text").AddComponent<Text>();
                    // Each slot gets an Image, a Text and a stars particle system under
                    // fx-stars-bonus; SlotText finds the text by the name Text.
                    ExampleLevel.Child(ExampleLevel.Child(slot, "fx-stars-bonus"), "stars").AddComponent<ParticleSystem>();
                }
                // The test expects normal active for a level with no extra resource and plus1 for
                // one with a single extra.
                bar = go.AddComponent<UIResourceManager>();
                bar.normal = new GameObject("normal");
                bar.plus1 = new GameObject("plus1");
                bar.plus2 = new GameObject("plus2");
                go.SetActive(true);
            }, level);
            return bar;
        }

        /// <summary>
        /// Child index i of the bar object, matching the creation order above.
        /// </summary>
        static Transform Slot(UIResourceManager bar, int i) { return bar.transform.GetChild(i); }

        static Text SlotText(UIResourceManager bar, int i) { return Slot(bar, i).Find("Text").GetComponent<Text>(); }

        [Fact]
        public void ResourceBarShowsStockFlashesAndTakesExtraSlots()
        {
            var bar = ResourceBar("level_2");
            // level_2 names one extra resource: it takes the first extra slot.
            Assert.False(bar.normal.activeSelf);
            Assert.True(bar.plus1.activeSelf);
            // Slot 3, the first extra slot, is switched on and typed SECRET; slot 4 stays off.
            Assert.True(Slot(bar, 3).gameObject.activeSelf);
            Assert.Equal(Resource.eType.SECRET, Slot(bar, 3).GetComponent<UIResourceSlot>().rType);
            Assert.False(Slot(bar, 4).gameObject.activeSelf);

            // A gain shows the new stock with a bounce in the slot's own colour.
            Give(Resource.eType.FOOD, 5);
            Give(Resource.eType.SECRET, 2);
            // Three frames let the bar react to both gains.
            EngineHost.Step(3);
            Assert.Equal("5", SlotText(bar, 0).text);
            Assert.Equal("2", SlotText(bar, 3).text);
            // Right after a gain, the slot's scale is away from one while the bounce runs, and the
            // text stays white.
            Assert.NotEqual(Vector3.one, Slot(bar, 0).localScale);
            Assert.Equal(Color.white, SlotText(bar, 0).color);

            // A spend flashes red and back.
            Publish(new PopResourcesCmd { resources = new[] { new Resource(Resource.eType.FOOD, 2) } });
            // The number drops at once on the spend, before any frame runs.
            Assert.Equal("3", SlotText(bar, 0).text);
            // At 0.3 s the text is red, by 0.8 s it is white again, and by 1.3 s the scale has
            // settled back to one.
            EngineHost.RunSeconds(0.3f);
            Assert.Equal(Color.red, SlotText(bar, 0).color);
            EngineHost.RunSeconds(0.5f);
            Assert.Equal(Color.white, SlotText(bar, 0).color);
            EngineHost.RunSeconds(0.5f);
            Assert.True(Vector3.Distance(Vector3.one, Slot(bar, 0).localScale) < 0.001f);

            // Reaching the maximum flashes the slot of that type.
            Service<ResourceManager>().maxCount = 4;
            // Giving 10 gold with a cap of 4 shows 4 in slot 1, the gold slot, and flashes it red.
            Give(Resource.eType.GOLD, 10);
            EngineHost.RunSeconds(0.3f);
            Assert.Equal("4", SlotText(bar, 1).text);
            Assert.Equal(Color.red, SlotText(bar, 1).color);
            Assert.Empty(EngineHost.exceptions);

            // A level with no extra resource keeps the normal layout.
            bar = ResourceBar("level_1");
            // The same builder with level_1 shows the normal layout and leaves both extra slots
            // off.
            Assert.True(bar.normal.activeSelf);
            Assert.False(bar.plus1.activeSelf || Slot(bar, 3).gameObject.activeSelf || Slot(bar, 4).gameObject.activeSelf);
        }

        /// <summary>
        /// Tracks are set while the object is inactive, so the playlist already has them when it
        /// wakes.
        /// </summary>
        static MusicPlaylist Playlist(params string[] tracks)
        {
            var go = new GameObject("music");
            go.SetActive(false);
            var playlist = go.AddComponent<MusicPlaylist>();
            playlist.tracks = tracks;
            go.SetActive(true);
            return playlist;
        }

        static string Music()
        {
            // Reads the name of the clip on the AudioSource of the object named SoundManager.
            return GameObject.Find("SoundManager").GetComponent<AudioSource>().clip.name;
        }

        [Fact]
        public void LevelMusicComesFromInspectorListOrMusicTable()
        {
            // A playlist with a track plays that track; an empty one gives music_level_1 from the
            // music table.
            TestWorld.Load(() => Playlist("menu_theme"));
            Assert.Equal("menu_theme", Music());
            TestWorld.Load(() => Playlist());
            Assert.Equal("music_level_1", Music());
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void MoreGamesButtonWaitsForPromotionThenOpensItsWindow()
        {
            EngineHost.Reset();
            new GameObject("promo").AddComponent<PromoService>();
            new GameObject("more-games-window").AddComponent<UIMoreGamesWindow>();
            var go = new GameObject("more-games");
            // The button object stays inactive while its Button, MoreGamesButton and CanvasGroup
            // are added, so the button wakes with group set.
            go.SetActive(false);
            go.AddComponent<Button>();
            var button = go.AddComponent<MoreGamesButton>();
            button.group = go.AddComponent<CanvasGroup>();
            go.SetActive(true);
            // After two frames with no promotion ready, the button is hidden at alpha 0 and can't
            // be clicked.
            EngineHost.Step(2);
            Assert.Equal(0f, button.group.alpha);
            Assert.False(button.group.interactable);

            // SetReady makes the button interactable at once, without a frame step; a click then
            // opens the more-games window.
            PromoService.instance.SetReady();
            Assert.True(button.group.interactable);
            button.GetComponent<Button>().onClick.Invoke();
            Assert.True(UIMoreGamesWindow.instance.gameObject.activeSelf);
        }

        [Fact]
        public void CanvasScalerFollowsScreenAndParallaxFollowsPointer()
        {
            EngineHost.Reset();
            var canvas = new GameObject("canvas");
            var scaler = canvas.AddComponent<CanvasScaler>();
            // The fitter is tested twice: beside a CanvasScaler, and alone, where it disables
            // itself.
            canvas.AddComponent<LowResolutionFitter>();
            var noScaler = new GameObject("plain").AddComponent<LowResolutionFitter>();
            EngineHost.Step(1);
            // At the starting screen size the reference is 1920x1080; with a height of 720 it
            // becomes 1024x768 on the next frame.
            Assert.Equal(new Vector2(1920, 1080), scaler.referenceResolution);
            Assert.False(noScaler.enabled);

            Screen.height = 720;
            EngineHost.Step(1);
            Assert.Equal(new Vector2(1024, 768), scaler.referenceResolution);

            // The background eases toward the side opposite the pointer.
            var image = new GameObject("background").AddComponent<ParallaxImage>();
            // The pointer is at the top-right screen corner, and after five seconds offsetMin has
            // eased to about (-20, -20).
            EngineHost.SetPointer(new Vector3(Screen.width, Screen.height, 0));
            EngineHost.RunSeconds(5f);
            Assert.True(Vector2.Distance(image.rectTransform.offsetMin, new Vector2(-20, -20)) < 0.1f);
        }

        [Fact]
        public void WallpaperFailsSafelyWithoutWindowsDesktop()
        {
            // Set gets an existing temporary file and still returns false on this host; the file
            // is deleted afterwards.
            var file = Path.GetTempFileName();
            Assert.False(WallpapersWin32.Set(file, WallpapersWin32.Style.Stretched));
            File.Delete(file);
        }

        // Ten pieces; assembled, piece i sits at (i - 4.5, 0) with its neighbours one unit left and
        // right. They start scattered in two rows, so no two neighbours are near each other.
        JigsawPart[] pieces;
        /// <summary>
        /// The puzzle builder assigns these fields on every load of puzzle_1, so after a reload
        /// they point at the new scene's objects.
        /// </summary>
        GameObject fullImage;

        /// <summary>
        /// Registers the puzzle_1 builder, loads the scene, and steps two frames so the pieces have
        /// taken any saved layout before a test acts.
        /// </summary>
        void PuzzleScene()
        {
            EngineHost.Reset();
            EngineHost.RegisterScene("puzzle_1", () =>
            {
                var kernel = new GameObject("kernel");
                // The kernel object carries the uFrame kernel, the input service and the main
                // camera that Drag uses to turn world points into screen points.
                kernel.AddComponent<uFrameKernel>();
                kernel.AddComponent<InputService>();
                var camera = ExampleLevel.Child(kernel, "camera");
                camera.tag = "MainCamera";
                camera.AddComponent<Camera>();
                fullImage = new GameObject("full");
                fullImage.AddComponent<SpriteRenderer>();
                // JigsawFullImage is looked up by name in UIEntity's assembly and added as a
                // component; the completion test watches the alpha of this object's
                // SpriteRenderer.
                fullImage.AddComponent(typeof(UIEntity).Assembly.GetType("GartaLin.Classes.JigsawFullImage"));
                pieces = new JigsawPart[10];
                for (int i = 0; i < 10; i++)
                {
                    var go = new GameObject("p" + i);
                    // Integer division pairs the pieces into columns 2.5 apart, with even pieces
                    // in the top row: p0 (-5, 2.5), p1 (-5, -2.5), p3 (-2.5, -2.5), p9 (5, -2.5).
                    go.transform.position = new Vector3(i / 2 * 2.5f - 5f, i % 2 == 0 ? 2.5f : -2.5f, 0);
                    go.AddComponent<SpriteRenderer>();
                    go.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
                    pieces[i] = go.AddComponent<JigsawPart>();
                    // Assembled x runs from -4.5 to 4.5: p0 at -4.5, p3 at -1.5, p9 at 4.5.
                    pieces[i].defaultPosition = new Vector3(i - 4.5f, 0, 0);
                }
                for (int i = 0; i < 10; i++)
                {
                    foreach (var side in new[] { -1, 1 })
                    {
                        // End pieces have one neighbour: p0 gets only a right slot, p9 only a left
                        // one, and the rest get two.
                        if (i + side < 0 || i + side > 9) continue;
                        var slot = ExampleLevel.Child(pieces[i].gameObject, "slot");
                        // A slot sits one unit to its side and names the neighbour that belongs
                        // there.
                        slot.transform.localPosition = new Vector3(side, 0, 0);
                        slot.AddComponent<JigsawPartSlot>().slotObject = pieces[i + side];
                    }
                }
            });
            SceneManager.LoadScene("puzzle_1");
            EngineHost.Step(2);
        }

        static void Drag(JigsawPart piece, Vector3 to)
        {
            // Presses at the piece's screen point (the Vector2 cast drops z) and steps so the
            // press registers. It then moves to the target and steps, and finally releases and
            // steps so any snap runs.
            var camera = Camera.main;
            EngineHost.SetPointer(camera.WorldToScreenPoint((Vector2)piece.transform.position));
            EngineHost.PressPointer();
            EngineHost.Step(2);
            EngineHost.SetPointer(camera.WorldToScreenPoint(to));
            EngineHost.Step(2);
            EngineHost.ReleasePointer();
            EngineHost.Step(2);
        }

        static void AssertAt(float x, float y, JigsawPart piece)
        {
            // The failure message names the piece and where it actually is.
            Assert.True(Vector2.Distance(new Vector2(x, y), piece.transform.position) < 0.01f, piece.name + " at " + piece.transform.position);
        }

        [Fact]
        public void JigsawPiecesShowDragAsGroupsSnapAndAreSavedAndLoaded()
        {
            FreshProfiles();
            // In an empty save folder, this true call is relied on to hand back a profile, unlike
            // the false call in the profile test, which returns null there.
            var profile = UserProfileManager.GetInstance().GetCurrentProfile(true);
            foreach (var name in new[] { "p0", "p1", "p3" })
            {
                profile.SetPuzzleCollected(name);
            }
            PuzzleScene();
            // Collected p3 is active, while uncollected p2 is not.
            Assert.True(pieces[3].gameObject.activeSelf);
            Assert.False(pieces[2].gameObject.activeSelf);

            // p1 dropped near p0's right side snaps onto it; then dragging p0 moves both.
            Drag(pieces[1], new Vector3(-3.7f, 2.7f, 0));
            // p0's right slot is at (-4, 2.5); p1, dropped at (-3.7, 2.7), snaps there, and its
            // group lists p0.
            AssertAt(-4f, 2.5f, pieces[1]);
            Assert.Equal(new[] { pieces[0] }, pieces[1].group);
            // Moving p0 down one unit takes p1 along at the same offset, while unjoined p3 stays
            // put.
            Drag(pieces[0], new Vector3(-5f, 1.5f, 0));
            AssertAt(-5f, 1.5f, pieces[0]);
            AssertAt(-4f, 1.5f, pieces[1]);
            AssertAt(-2.5f, -2.5f, pieces[3]);

            // The layout is saved to disk and comes back with the scene.
            Reopen();
            // The reload builds new pieces, whose positions and groups come back from the profile;
            // p0's group now names p1.
            SceneManager.LoadScene("puzzle_1");
            EngineHost.Step(2);
            AssertAt(-5f, 1.5f, pieces[0]);
            AssertAt(-4f, 1.5f, pieces[1]);
            Assert.Equal(new[] { "p1" }, pieces[0].group.Select(p => p.name));
            Assert.Empty(EngineHost.exceptions);
        }

        [Fact]
        public void TenJoinedPiecesCompleteThePuzzleAndFadeInTheFullImage()
        {
            FreshProfiles();
            var profile = UserProfileManager.GetInstance().GetCurrentProfile(true);
            // All ten pieces are collected, so every piece is active.
            var names = Enumerable.Range(0, 10).Select(i => "p" + i).ToArray();
            foreach (var name in names)
            {
                profile.SetPuzzleCollected(name);
            }
            // An earlier session left p0..p8 joined in place.
            for (int i = 0; i < 9; i++)
            {
                // Each saved entry holds the other eight joined names and the piece's assembled
                // position; for example, p2 has group p0, p1, p3..p8 and x = -2.5.
                profile.storage["puzzle_1_jigsaw_p" + i] = new Hashtable
                {
                    { "group", names.Take(9).Where(n => n != "p" + i).ToArray() },
                    { "x", i - 4.5f }, { "y", 0f }, { "z", 0f }, { "zrot", 0f }
                };
            }
            PuzzleScene();
            var image = fullImage.GetComponent<SpriteRenderer>();
            // Before completion the full image is fully transparent.
            Assert.Equal(0f, image.color.a);

            // p9 starts at (5, -2.5); dropped at (4.7, 0.3) it is near p8's right slot at (4.5,
            // 0), snaps there and joins the other nine.
            Drag(pieces[9], new Vector3(4.7f, 0.3f, 0));
            Assert.Equal(9, pieces[9].group.Length);
            Assert.True(profile.IsPuzzleCompleted(1));
            // Completion disables every piece's collider and sprite, leaves p9 in its place and
            // starts the fade: alpha is below 1 at once and 1 after 1.1 s.
            Assert.All(pieces, p => Assert.False(p.GetComponent<Collider2D>().enabled));
            Assert.All(pieces, p => Assert.False(p.GetComponent<SpriteRenderer>().enabled));
            AssertAt(4.5f, 0f, pieces[9]);
            Assert.True(image.color.a < 1f);
            EngineHost.RunSeconds(1.1f);
            Assert.Equal(1f, image.color.a);

            // Reloaded, a completed puzzle shows the full image with the pieces hidden in place.
            Reopen();
            // The reloaded scene shows the full image at alpha 1 without waiting, with the pieces
            // hidden at their assembled places (p3 at -1.5).
            SceneManager.LoadScene("puzzle_1");
            EngineHost.Step(2);
            Assert.Equal(1f, fullImage.GetComponent<SpriteRenderer>().color.a);
            Assert.False(pieces[3].GetComponent<SpriteRenderer>().enabled);
            AssertAt(-1.5f, 0f, pieces[3]);
            Assert.Empty(EngineHost.exceptions);
        }
    }
}
