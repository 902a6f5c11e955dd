/*
 * Runs the game from text commands and reports it back as text. Boot resets Engine with the
 * saved-settings file and registers the scene builders, then loads Preload and runs a second of
 * frames. Command turns each word into key, axis, mouse or button input, steps FRAMES frames, and
 * returns Screen. Screen and AppendBoard read the live objects in Engine.Objects, so they print
 * whatever the last frame left behind.
 */
using System;
using System.Linq;
using System.Text;
using Match3;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;

namespace Example
{
    /// <summary>
    /// The host's part: boots the game through Preload, turns the command language into input and
    /// frames, and prints the screen as text.
    /// </summary>
    public static class Game
    {
        /// <summary>The frames that follow each command: one second.</summary>
        public const int FRAMES = 60;

        /// <summary>
        /// The order matters: Register must name the scenes before LoadScene asks for Preload, and
        /// the frames let the loaded scene run before Program prints the first screen.
        /// </summary>
        public static void Boot(string prefsPath)
        {
            Engine.Reset(prefsPath);
            Engine.SetScreen(100, 240);
            Scenes.Register();
            SceneManager.LoadScene("Preload");
            Frames(FRAMES);
        }

        public static void Frames(int n)
        {
            // The loop stops early once the game asks to quit, so neither a wait nor a command's
            // trailing second runs frames after that.
            for (int i = 0; i < n && !Engine.QuitRequested; i++) Engine.Frame();
        }

        /// <summary>Runs one command of the example's language and returns the screen after it.</summary>
        public static string Command(string line)
        {
            // The count of 2 keeps everything after the first word as one argument. For example,
            // "click remove ads" gives the command "click" and the argument "remove ads". The line
            // must hold at least one word, because words[0] is read; Program skips blank lines
            // before calling.
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
            switch (words[0])
            {
                case "left": Press(KeyCode.LeftArrow, "Horizontal", -1); break;
                case "right": Press(KeyCode.RightArrow, "Horizontal", 1); break;
                case "up": Press(KeyCode.UpArrow, "Vertical", 1); break;
                case "down": Press(KeyCode.DownArrow, "Vertical", -1); break;
                // Select and help have no key, so they only set their input axis for one frame.
                case "select": Press(KeyCode.None, "Select", 1); break;
                case "help": Press(KeyCode.None, "Help", 1); break;
                case "key":
                    // Key names match without regard to case. Escape also sets the Cancel axis for
                    // that frame.
                    if (!Enum.TryParse(arg, true, out KeyCode key)) return "unknown key: " + arg;
                    Press(key, key == KeyCode.Escape ? "Cancel" : null, 1);
                    break;
                case "swipe":
                    if (!Swipe(arg)) return "unknown direction: " + arg;
                    break;
                case "click":
                    if (!Click(arg)) return "no active button: " + arg;
                    break;
                case "wait":
                    // A negative or non-numeric count is refused before any frame runs. A valid
                    // wait runs its n frames and then the usual FRAMES more.
                    if (!int.TryParse(arg, out int n) || n < 0) return "wait takes a number of frames";
                    Frames(n);
                    break;
                // Each refusal returns only the message: no frames run and no screen is printed.
                default: return "unknown command: " + words[0];
            }
            // Every accepted command is followed by one second of frames, so moves and animations
            // settle before the screen is read.
            Frames(FRAMES);
            return Screen();
        }

        /// <summary>Holds a key and its axis for one frame, then lets go.</summary>
        static void Press(KeyCode key, string axis, float value)
        {
            if (key != KeyCode.None) Engine.PressKey(key);
            if (axis != null) Engine.SetAxis(axis, value);
            // The game sees the key down and the axis set during this one frame only. Letting go
            // afterwards means a press never carries over into the next command.
            Engine.Frame();
            if (key != KeyCode.None) Engine.ReleaseKey(key);
            if (axis != null) Engine.SetAxis(axis, 0);
        }

        /// <summary>A mouse drag of one tile from the player coin (the screen's middle off Main).</summary>
        static bool Swipe(string dir)
        {
            Vector3 d;
            switch (dir)
            {
                // The step of 16 matches Level.scale in Scenes.MainScene, so each drag covers one
                // tile.
                case "left": d = new Vector3(-16, 0); break;
                case "right": d = new Vector3(16, 0); break;
                case "up": d = new Vector3(0, 16); break;
                case "down": d = new Vector3(0, -16); break;
                default: return false;
            }
            // Coin positions are world units around the screen's centre, and adding half the
            // screen turns them into mouse coordinates. On a 100 by 240 screen, a coin at (-16,
            // 32) gives a start of (34, 152). Without a Level or player, the drag starts at the
            // middle.
            Vector3 start = new Vector3(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2);
            Level level = Find<Level>();
            if (level != null && level.player0 != null)
            {
                Vector3 p = level.player0.coinGfx.gameObject.transform.position;
                start = new Vector3(p.x + UnityEngine.Screen.width / 2, p.y + UnityEngine.Screen.height / 2);
            }
            // The drag takes three frames: button down at the start, held at the point one tile
            // away, then released there.
            Engine.SetMouse(start, true);
            Engine.Frame();
            Engine.SetMouse(start + d, true);
            Engine.Frame();
            Engine.SetMouse(start + d, false);
            Engine.Frame();
            return true;
        }

        static bool Click(string name)
        {
            // The first active object with the name and an enabled Button is used. Inactive
            // objects, such as the buttons Scenes hides, never match.
            Button button = Engine.Objects.Where(o => o && o.name == name && o.activeInHierarchy)
                .Select(o => o.GetComponent<Button>()).FirstOrDefault(b => b != null && b.enabled);
            if (button == null) return false;
            if (EventSystem.current) EventSystem.current.currentSelectedGameObject = button.gameObject;
            // The listeners run at once, with no frame stepped; Command runs the frames
            // afterwards.
            button.onClick.Invoke();
            return true;
        }

        /// <summary>
        /// Returns the first T found in Engine.Objects order, or null. The `o =&gt; o` test drops
        /// destroyed objects through UnityEngine.Object's bool conversion.
        /// </summary>
        public static T Find<T>() where T : Component
            => Engine.Objects.Where(o => o).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);

        /// <summary>
        /// The screen as text: the scene, the open dialog, every active Text and SpriteText, and on
        /// Main the board, the energy and the hint.
        /// </summary>
        public static string Screen()
        {
            var s = new StringBuilder();
            s.Append("scene ").Append(Engine.ActiveScene).Append('\n');
            // Dialog.open is already true while a delayed dialog waits and no panel is active yet;
            // that case prints as "(coming)".
            if (Dialog.open && Dialog.dialog)
            {
                string shown = null;
                foreach (Transform panel in Dialog.dialog.transform)
                    if (panel.gameObject.activeSelf && panel.gameObject != Dialog.dialog.background) shown = panel.gameObject.name;
                s.Append("dialog ").Append(shown ?? "(coming)").Append('\n');
            }
            MenuSlot menu = Find<MenuSlot>();
            // Prints the text of the menu entry at selectionIndex.
            if (menu != null && menu.gameObject.activeInHierarchy) s.Append("menu > ").Append(menu.texts[menu.selectionIndex].text).Append('\n');
            foreach (GameObject o in Engine.Objects.Where(o => o && o.activeInHierarchy))
            {
                Text text = o.GetComponent<Text>();
                if (text != null && text.text.Length > 0)
                    s.Append("text ").Append(text.text).Append(text.color == Color.gray ? " (grey)" : string.Empty).Append('\n');
                SpriteText spriteText = o.GetComponent<SpriteText>();
                if (spriteText != null && spriteText.text.Length > 0)
                    s.Append("spritetext ").Append(o.name).Append(": ").Append(spriteText.text.Replace("\n", " / ")).Append('\n');
            }
            // The board, energy and hint lines appear only on Main.
            Level level = Engine.ActiveScene == "Main" ? Find<Level>() : null;
            if (level != null && level.board != null) AppendBoard(s, level);
            return s.ToString().TrimEnd('\n');
        }

        static void AppendBoard(StringBuilder s, Level level)
        {
            Board board = level.board;
            for (int y = 0; y < board.height; y++)
            {
                for (int x = 0; x < board.width; x++)
                    s.Append(Coin.GetNameFromId(board.tiles[x + y * board.width].coin.id).PadRight(10));
                s.Append('\n');
            }
            PlayerControl player = level.player0;
            s.Append("energy ").Append(player.energy).Append(player.dead ? " (dead)" : string.Empty).Append('\n');
            PathBoardGfx hint = player.pathBoardGfx;
            s.Append("help ").Append(hint.charges).Append(hint.freeCharges ? " free" : string.Empty)
                .Append(level.pathButton.hiding ? string.Empty : ", help button shown").Append('\n');
            // A hint is printed only while its renderer isn't fully clear.
            if (hint.renderer.color != Color.clear)
            {
                Vector3 p = hint.renderer.transform.localPosition;
                // Dividing the local position by scale gives tile coordinates, with y negated
                // because rows count downward. At scale 16, a position of (32, -48) prints as 2,3.
                s.Append("hint at ").Append(Mathf.Round(p.x / level.scale)).Append(',').Append(Mathf.Round(-p.y / level.scale)).Append('\n');
            }
        }
    }
}
