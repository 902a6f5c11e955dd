/*
 * Builds each scene's objects in code: it creates the GameObjects, adds components and fills in
 * the fields the game's scripts read. Register pairs each scene name with its builder, so it must
 * run before Game.Boot loads Preload. The builders share small helpers for named objects, sprite
 * cells, buttons and dialog panels. They also share one static buttons list: Title, Main and
 * GameOver each start it anew, and AddButton fills it. Every sprite comes by index from the
 * Textures/sprites sheet.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;

namespace Example
{
    /// <summary>
    /// Builds the four scenes as the scene files would hold them: the objects, their components and
    /// the field values that the game's scripts need.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// The buttons made by AddButton in the scene being built. TitleScene hands this same list
        /// to ButtonListEvent, so buttons made later in that scene are in it too.
        /// </summary>
        static List<Button> buttons;

        public static void Register()
        {
            // These names are the ones LoadScene is called with.
            Engine.RegisterScene("Preload", PreloadScene);
            Engine.RegisterScene("Title", TitleScene);
            Engine.RegisterScene("Main", MainScene);
            Engine.RegisterScene("GameOver", GameOverScene);
        }

        public static void PreloadScene()
        {
            // Transition's cover, mask and animator are children of its object. The clip-end names
            // are set on the animator before TransitionListener is placed beside it.
            Obj("Preload").AddComponent<Preload>();
            GameObject go = Obj("Transition");
            Transition transition = go.AddComponent<Transition>();
            transition.cover = Obj("cover", go).AddComponent<Image>();
            transition.mask = Obj("mask", go).AddComponent<Image>();
            GameObject maskAnim = Obj("maskAnim", go);
            transition.maskAnim = maskAnim.AddComponent<Animator>();
            // SetClipEnd names the message for the end of each clip, OnInComplete after
            // transition-in and OnOutComplete after transition-out.
            transition.maskAnim.SetClipEnd("transition-in", "OnInComplete");
            transition.maskAnim.SetClipEnd("transition-out", "OnOutComplete");
            // TransitionListener sits on the same object as the animator and is given the
            // transition.
            maskAnim.AddComponent<TransitionListener>().transition = transition;
        }

        public static void TitleScene()
        {
            // A fresh list, so buttons from an earlier scene stay out of this one.
            buttons = new List<Button>();
            Camera cam = MakeCamera();
            BackgroundSquares background = MakeBackground();
            TitleUI ui = Obj("TitleUI").AddComponent<TitleUI>();
            Dialog dialog = MakeDialog();
            // Each panel is a child named for its dialog, because Dialog finds panels with
            // transform.Find on the name given to Show.
            GameObject settings = Panel(dialog, "Settings");
            ui.sfxButton = MakeButton("sound", settings, ui.ToggleSfx);
            MakeButton("autorun", settings, ui.ToggleAutoRun);
            MakeButton("close", settings, dialog.Close);
            // The yes and no buttons call Dialog.Yes and Dialog.No, which run the actions passed
            // to Show.
            Confirm(dialog, "ConfirmNewGame");

            ui.cam = cam;
            ui.backgroundSquares = background;
            ui.dialog = dialog;
            // The store, sign-in and touch buttons are the mobile layout's; the desktop menu hides them.
            ui.removeAdsButton = Hidden(MakeButton("remove ads", null, ui.RemoveAds));
            ui.restorePurchasesButton = Hidden(MakeButton("restore", null, ui.RestorePurchases));
            ui.loginButton = Hidden(MakeButton("scores", null, ui.ShowScores));
            ui.playButton = Hidden(MakeButton("play", null, ui.ContinueGame));
            // Best starts empty, and Game.Screen prints no empty Text, so it shows nothing until
            // the script sets it.
            ui.bestScore = MakeText("best", null, string.Empty);
            // Each cell is read from the sheet by index. An index past the end of the cut sheet
            // throws.
            ui.sfxOnSprite = Cell(300);
            ui.sfxOffSprite = Cell(301);
            ui.continueSprite = Cell(302);
            ui.continueDownSprite = Cell(303);

            GameObject menuObj = Obj("menu");
            MenuSlot menu = menuObj.AddComponent<MenuSlot>();
            GameObject anchor = Obj("anchor", menuObj);
            menu.anchor = anchor.transform;
            menu.texts = new List<Text>();
            menu.events = new List<UnityEvent>();
            // Items and calls are parallel: entry i's Text and UnityEvent share index i.
            // Game.Screen reads texts at selectionIndex.
            string[] items = { "continue", "new game", "sound on", "auto run off" };
            UnityAction[] calls = { ui.ContinueGame, ui.NewGame, ui.ToggleSfx, ui.ToggleAutoRun };
            for (int i = 0; i < items.Length; i++)
            {
                Text text = MakeText(items[i], anchor, items[i]);
                // The entries stack 12 units apart under the anchor: continue at 0, new game at
                // -12, sound on at -24, auto run off at -36.
                text.transform.localPosition = new Vector3(0, -12 * i);
                menu.texts.Add(text);
                UnityEvent e = new UnityEvent();
                e.AddListener(calls[i]);
                menu.events.Add(e);
            }
            ui.menuSlot = menu;

            MakeButton("settings", null, ui.OpenSettings);
            // The settings button is made before the list is handed over, and the list is shared,
            // so ButtonListEvent covers every button of this scene.
            ButtonListEvent sounds = Obj("buttonSounds").AddComponent<ButtonListEvent>();
            sounds.buttons = buttons;
            sounds.callback = new UnityEvent();
            sounds.callback.AddListener(ui.ButtonSound);
            // The font is a new Font named "menu", made here rather than loaded.
            Obj("fonts").AddComponent<UnityHatesCrispFonts>().targets = new List<Font> { new Font { name = "menu" } };
        }

        public static void MainScene()
        {
            // A fresh list for Main's buttons.
            buttons = new List<Button>();
            Camera cam = MakeCamera();
            BackgroundSquares background = MakeBackground();

            Lib lib = Obj("Lib").AddComponent<Lib>();
            lib.white = Cell(288);
            lib.shroud = Cell(289);
            lib.path = Cell(290);
            // Cells(304, 7) takes cells 304 to 310; the next two lines take 311 and 312, then 313
            // to 315.
            lib.helpPanel = Cells(304, 7);
            lib.helpBack = Cells(311, 2);
            lib.helpIcon = Cells(313, 3);

            Level level = Obj("Level").AddComponent<Level>();
            // A 7 by 7 board at 16 units a tile. AppendBoard's hint position divides by this
            // scale, and Swipe's 16-unit step matches it.
            level.width = 7;
            level.height = 7;
            level.scale = 16;
            level.spriteScale = 1;
            level.state = Level.State.PLAY;
            GameObject prefabs = Obj("prefabs");
            // Deactivating the parent keeps the templates below it inactive in the hierarchy, so
            // they don't show and Game's Click and Screen skip them.
            prefabs.SetActive(false);
            level.coinPrefab = SpriteObj("coin", prefabs);
            level.collectPrefab = SpriteObj("collect", prefabs);
            level.cardPrefab = SpriteObj("card", prefabs);
            level.handPrefab = Hand(prefabs);
            level.slotsInPrefab = Obj("slotsIn", prefabs);
            level.slotsInPrefab.AddComponent<Animator>();
            level.slotsOutPrefab = Obj("slotsOut", prefabs);
            level.slotsOutPrefab.AddComponent<Animator>();

            GameObject panelObj = Obj("scorePanel");
            ScorePanel panel = panelObj.AddComponent<ScorePanel>();
            panel.text = Obj("score", panelObj).AddComponent<SpriteText>();
            panel.text.transform.localPosition = new Vector3(-12, 12);
            panel.box = Obj("box", panelObj);
            panel.box.AddComponent<SpriteRenderer>();
            panel.box.transform.localPosition = new Vector3(-32, 12);
            panel.hand = Hand(panelObj);
            panel.hand.transform.localPosition = new Vector3(-20, 32);

            GameObject help = Obj("help");
            // One object carries PathButton, its Image and a Button whose click runs
            // PathButton.Click. AddButton reuses the Image already there instead of adding a
            // second.
            PathButton pathButton = help.AddComponent<PathButton>();
            pathButton.buttonImage = help.AddComponent<Image>();
            pathButton.rectTransform = help.GetComponent<RectTransform>();
            pathButton.rectTransform.sizeDelta = new Vector2(32, 32);
            AddButton(help, pathButton.Click);
            pathButton.wordsImage = Obj("words", help).AddComponent<Image>();
            pathButton.iconImage = Obj("icon", help).AddComponent<Image>();

            MainUI ui = Obj("MainUI").AddComponent<MainUI>();
            Dialog dialog = MakeDialog();
            GameObject settings = Panel(dialog, "Settings");
            ui.sfxButton = MakeButton("sound", settings, ui.ToggleSfx);
            ui.autoRunButton = MakeButton("autorun", settings, ui.ToggleAutoRun);
            MakeButton("close", settings, dialog.Close);
            MakeButton("quit", settings, ui.QuitToTitle);
            MakeButton("more", settings, ui.MoreGames);
            Confirm(dialog, "ConfirmQuit");
            Confirm(dialog, "ConfirmCashIn");
            // Confirm returns the Rewind panel so the level's rewindHelp text can sit inside it.
            GameObject rewind = Confirm(dialog, "Rewind");
            level.rewindHelp = Obj("rewindHelp", rewind).AddComponent<SpriteText>();
            ui.level = level;
            ui.removeAdsButton = Hidden(MakeButton("remove ads", null, ui.RemoveAds));
            ui.sfxOnSprite = Cell(300);
            ui.sfxOffSprite = Cell(301);
            ui.autoRunOnSprite = Cell(302);
            ui.autoRunOffSprite = Cell(303);

            GameObject settingsObj = Obj("settings");
            SettingsButton settingsButton = settingsObj.AddComponent<SettingsButton>();
            settingsButton.image = settingsObj.AddComponent<Image>();
            settingsButton.image.rectTransform.sizeDelta = new Vector2(16, 16);
            // The Image added just above is reused by AddButton, and the Button it returns is kept
            // on SettingsButton.
            settingsButton.button = AddButton(settingsObj, settingsButton.OnClick);
            settingsButton.count = 120;
            settingsButton.fadeSteps = 20;

            // Only Main gets an EventSystem; Game.Click sets a selection only when
            // EventSystem.current exists.
            Obj("EventSystem").AddComponent<EventSystem>();

            // Cross-references are filled in last, once every object they point at exists.
            level.cam = cam;
            level.lib = lib;
            level.scorePanels = new List<ScorePanel> { panel };
            level.background = background;
            level.dialog = dialog;
            level.pathButton = pathButton;
        }

        public static void GameOverScene()
        {
            // A fresh list for GameOver's buttons.
            buttons = new List<Button>();
            Camera cam = MakeCamera();
            BackgroundSquares background = MakeBackground();
            GameOverUI ui = Obj("GameOverUI").AddComponent<GameOverUI>();
            ui.cam = cam;
            ui.backgroundSquares = background;
            ui.text = Obj("text").AddComponent<SpriteText>();
            ui.scoresButton = MakeButton("scores", null, ui.ShowScores);
            // Cells 314 and 315 are also two of the help icon cells in Main.
            ui.googleButtonUp = Cell(314);
            ui.googleButtonDown = Cell(315);
            MakeButton("play", null, ui.PlayGame);
            MakeButton("title", null, ui.QuitToTitle);
        }

        static GameObject Obj(string name, GameObject parent = null)
        {
            GameObject go = new GameObject(name);
            // SetParent with worldPositionStays false keeps the child at the parent's origin, so
            // positions set later are relative to the parent.
            if (parent != null) go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// Each call runs LoadAll again. Resources keeps the cut sheet by type and path, so the
        /// file is read only once, but every call builds a new array.
        /// </summary>
        static Sprite Cell(int index) => Resources.LoadAll<Sprite>("Textures/sprites")[index];

        static List<Sprite> Cells(int first, int count)
        {
            List<Sprite> list = new List<Sprite>();
            // For example, Cells(311, 2) gives cells 311 and 312.
            for (int i = 0; i < count; i++) list.Add(Cell(first + i));
            return list;
        }

        static Camera MakeCamera()
        {
            Camera cam = Obj("Main Camera").AddComponent<Camera>();
            // An orthographic size of 120 is half the view's height, so 240 units show top to
            // bottom. A z of -10 keeps the camera in front of sprites at z 0.
            cam.orthographicSize = 120;
            cam.transform.localPosition = new Vector3(0, 0, -10);
            return cam;
        }

        static BackgroundSquares MakeBackground()
        {
            GameObject go = Obj("background");
            BackgroundSquares squares = go.AddComponent<BackgroundSquares>();
            squares.spriteRenderer = go.AddComponent<SpriteRenderer>();
            return squares;
        }

        static GameObject SpriteObj(string name, GameObject parent)
        {
            GameObject go = Obj(name, parent);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<Animator>();
            return go;
        }

        /// <summary>A hand: HandLib over five card children and a rank child.</summary>
        static GameObject Hand(GameObject parent)
        {
            GameObject hand = Obj("hand", parent);
            HandLib lib = hand.AddComponent<HandLib>();
            lib.cards = new List<GameObject>();
            // Card i sits at x 10 * i, and the rank sits below at (20, -12).
            for (int i = 0; i < ScorePanel.CARD_TOTAL; i++)
            {
                GameObject card = SpriteObj("card" + i, hand);
                card.transform.localPosition = new Vector3(10 * i, 0);
                lib.cards.Add(card);
            }
            lib.rank = Obj("rank", hand);
            lib.rank.AddComponent<SpriteRenderer>();
            lib.rank.transform.localPosition = new Vector3(20, -12);
            return hand;
        }

        static Button AddButton(GameObject go, UnityAction onClick)
        {
            // An existing Image is kept, so objects that set up their own Image first don't get a
            // second one.
            if (go.GetComponent<Image>() == null) go.AddComponent<Image>();
            Button button = go.AddComponent<Button>();
            button.onClick.AddListener(onClick);
            // Needs buttons set by the current scene's builder; Preload makes no buttons.
            buttons.Add(button);
            return button;
        }

        static Button MakeButton(string name, GameObject parent, UnityAction onClick) => AddButton(Obj(name, parent), onClick);

        static Button Hidden(Button button)
        {
            // Only the object is deactivated; the button and its listener stay in place.
            button.gameObject.SetActive(false);
            return button;
        }

        static Text MakeText(string name, GameObject parent, string value)
        {
            Text text = Obj(name, parent).AddComponent<Text>();
            text.text = value;
            return text;
        }

        static Dialog MakeDialog()
        {
            GameObject go = Obj("Dialog");
            Dialog dialog = go.AddComponent<Dialog>();
            // The background is a button child of the dialog that calls BackgroundClick. As a
            // child, Dialog.Init hides it along with the panels, and Game.Screen leaves it out
            // when naming the shown panel.
            dialog.background = MakeButton("background", go, dialog.BackgroundClick).gameObject;
            return dialog;
        }

        static GameObject Panel(Dialog dialog, string name)
        {
            GameObject panel = Obj(name, dialog.gameObject);
            // The Image makes the panel a child Dialog can show and hide by name.
            panel.AddComponent<Image>();
            return panel;
        }

        static GameObject Confirm(Dialog dialog, string name)
        {
            GameObject panel = Panel(dialog, name);
            // Yes and no are children named "yes" and "no". Because Click takes the first active
            // match, only one panel of a dialog should be shown at a time.
            MakeButton("yes", panel, dialog.Yes);
            MakeButton("no", panel, dialog.No);
            return panel;
        }
    }
}
