/*
 * Runs the game inside the emulated engine for a text session. Start clears the game's static
 * state, resets the engine onto a data folder, starts the accounts server once and points the game
 * at it through GAME_HOSTS, then runs frames until SceneMain is active. Run splits one command
 * line into words and Dispatch acts on it through EngineHost and Input. Most commands then run
 * COMMAND_TIME of game time. The lines Print gathered are returned, followed by any mails the
 * server queued. The lookup helpers find active components by object name or hierarchy path, and
 * Show renders the screen as lines. Start must come before Run, because the commands rely on a
 * loaded scene and on the server.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Does the Unity player's part: starts the game on a data folder, runs frames and turns one-line
/// commands into touches, clicks and keys. Run returns what the command printed.
/// </summary>
public class Host
{
    /// <summary>Game time run after every command, so its effect shows.</summary>
    public const float COMMAND_TIME = 0.1f;
    /// <summary>Game time run after SceneMain is loaded, before the first command.</summary>
    public const float BOOT_TIME = 1f;

    /// <summary>
    /// Printed for "help" and again after an unknown command; keep it in step with the cases in
    /// Dispatch.
    /// </summary>
    public const string HELP =
        "commands: wait S | show | click NAME | tap TILE | tap X Y | drag X Y DX DY | pinch D | key CODE |\n" +
        "          type NAME TEXT | toggle NAME | scroll NAME V | send OBJECT METHOD [ARG] | resize W H |\n" +
        "          pause | resume | network on|off | accounts on|off |\n" +
        "          start DIR [DEVICE] | quit";

    /// <summary>
    /// Set only by quit and cleared by Start; Program stops reading input once it turns true.
    /// </summary>
    public bool HasQuit { get; private set; }

    /// <summary>The folder the game's asset and feed host reads from (a test may give its own).</summary>
    public string AssetFolder = Path.Combine(AppContext.BaseDirectory, "server");

    /// <summary>
    /// A new builder is made at the top of each Run, and Print appends to it, so Print only has a
    /// target while a Run is under way.
    /// </summary>
    StringBuilder output;
    /// <summary>
    /// Kept so that the start command restarts on the platform first given, not on the default.
    /// </summary>
    NorvitiaPlatform.PlatformType platform;
    /// <summary>
    /// Static so it survives Host restarts made by start. It is created on the first Start; quit
    /// stops it and sets it to null, so the next Start makes a new server with no accounts.
    /// </summary>
    static AccountsServer accountsServer;
    /// <summary>
    /// A concurrent queue so that the server's Mailed handler can enqueue from whatever thread
    /// raises it; Run drains it after every command.
    /// </summary>
    static readonly ConcurrentQueue<string> mails = new ConcurrentQueue<string>();

    /// <summary>
    /// A fresh start, as a new process would make: the game's statics, the engine, the data folder
    /// (persistentDataPath: PlayerPrefs, download cache) and the platform.
    /// </summary>
    public void Start(string dataDir, NorvitiaPlatform.PlatformType platform = NorvitiaPlatform.PlatformType.PC)
    {
        // Makes sure the data folder exists; the call does nothing if it is already there.
        Directory.CreateDirectory(dataDir);
        // Game statics are cleared before the engine and scene come up, so nothing from an earlier
        // run leaks into the new one.
        ResetStatics(typeof(SceneMain).Assembly);
        EngineHost.Reset(Path.GetFullPath(dataDir));
        NorvitiaPlatform.platformType = platform;
        this.platform = platform;
        HasQuit = false;

        // The game's servers: the accounts stand-in (an outside service, so it keeps its accounts
        // across restarts until quit) and the asset/feed folder.
        if (accountsServer == null)
        {
            // The Mailed handler decrypts both values with the game's own routine and formats a
            // mailbox line, which Run prints after the command that caused it.
            accountsServer = new AccountsServer();
            // The player's mailbox: the service's mails are printed after the command that caused them.
            accountsServer.Mailed += (address, pwd) => mails.Enqueue("mail to " + kEncryption.Decrypt(address, 'x') + ": your password is " + kEncryption.Decrypt(pwd, 'I'));
            accountsServer.Start();
        }
        // Written on every Start because AssetFolder may have been changed by the caller between
        // starts.
        Environment.SetEnvironmentVariable("GAME_HOSTS", accountsServer.GameHosts(AssetFolder));

        // Gives SceneManager the builders that LoadScene looks up by name.
        Scenes.Register();
        EngineHost.LoadScene("SceneLoad");
        // SceneLoad moves on to SceneMain by itself. The loop is capped at 600 frames; if
        // SceneMain never becomes active it simply ends, and BOOT_TIME still runs.
        for (int i = 0; i < 600 && SceneManager.GetActiveScene().name != "SceneMain"; i++)
        {
            EngineHost.Frame();
        }
        EngineHost.Run(BOOT_TIME);
    }

    /// <summary>Every static field of the game back to its initial value.</summary>
    static void ResetStatics(Assembly assembly)
    {
        // Every type in the game assembly is visited. Open generic definitions are skipped because
        // their statics cannot be set or their initializers called without type arguments.
        foreach (Type t in assembly.GetTypes())
        {
            if (t.IsGenericTypeDefinition)
            {
                continue;
            }
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Constants and readonly fields keep their values here; only the rerun initializer
                // below can assign them again. Value-type fields get their default (0, false,
                // zeroed struct) and references get null.
                if (!f.IsLiteral && !f.IsInitOnly)
                {
                    // Activator.CreateInstance on a value type gives its default value, the same
                    // as a fresh static would hold before the initializer runs.
                    f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                }
            }
            if (t.TypeInitializer != null)
            {
                // Invoking a type initializer through reflection does not run it again; a call
                // from generated code does.
                DynamicMethod rerun = new DynamicMethod("cctor", null, Type.EmptyTypes, typeof(Host).Module, true);
                ILGenerator il = rerun.GetILGenerator();
                // The initializer runs only after all of this type's fields have been cleared, so
                // values it assigns are not wiped out afterwards.
                il.Emit(OpCodes.Call, t.TypeInitializer);
                il.Emit(OpCodes.Ret);
                ((Action)rerun.CreateDelegate(typeof(Action)))();
            }
        }
    }

    /// <summary>
    /// Blank lines and lines starting with # print nothing and run no game time. Any exception a
    /// command throws becomes an "error:" line instead of ending the session, and queued mails are
    /// printed after it in either case.
    /// </summary>
    public string Run(string command)
    {
        output = new StringBuilder();
        string line = command.Trim();
        // Words are split on spaces only. Commands that take free text (type, send, tap NAME) read
        // it from the trimmed line through Rest, so spacing inside that text is kept.
        string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0 || a[0].StartsWith("#"))
        {
            return "";
        }
        try
        {
            // Only the command word is lowered, so "CLICK ButtonMenu" works while object names
            // keep their case.
            Dispatch(a[0].ToLowerInvariant(), a, line);
        }
        catch (Exception e)
        {
            Print("error: " + e.Message);
        }
        while (mails.TryDequeue(out string mail))
        {
            Print(mail);
        }
        return output.ToString();
    }

    void Dispatch(string cmd, string[] a, string line)
    {
        // Cases that return (wait, show, help, quit, start, unknown) skip the COMMAND_TIME run at
        // the end, and cases that break get it. A missing argument throws an index error, which
        // Run prints.
        switch (cmd)
        {
            case "wait":
                EngineHost.Run(Float(a[1]));
                return;
            case "show":
                Show();
                return;
            case "help":
                Print(HELP);
                return;
            case "quit":
                // The server is stopped and dropped so that a later Start builds a new one.
                EngineHost.Quit();
                HasQuit = true;
                accountsServer?.Stop();
                accountsServer = null;
                return;
            case "click":
                Click(a[1]);
                break;
            case "tap":
                // "tap 120 80" presses that screen point. Anything else is taken as a tile name:
                // "tap 3" has only two words, so it looks for a tile whose name is or ends with
                // "3".
                if (a.Length == 3 && IsNumber(a[1]) && IsNumber(a[2]))
                {
                    Press(new Vector3(Float(a[1]), Float(a[2]), 0), a[1] + " " + a[2]);
                }
                else
                {
                    TapTile(Rest(line, 1));
                }
                break;
            case "drag":
                Drag(new Vector2(Float(a[1]), Float(a[2])), new Vector2(Float(a[3]), Float(a[4])));
                break;
            case "pinch":
                Pinch(Float(a[1]));
                break;
            case "key":
                // The key name is parsed without regard to case, so "key escape" gives
                // KeyCode.Escape. An unknown name throws, and Run shows the error.
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true));
                Print("key " + a[1]);
                break;
            case "type":
                {
                    tk2dUITextInput input = Find<tk2dUITextInput>(a[1]);
                    // The text is assigned directly, with no key events. Rest keeps inner spaces,
                    // so "type inputLoginEmail a  b" sets "a  b".
                    input.Text = Rest(line, 2);
                    Print("typed " + PathOf(input.transform) + ": " + input.Text);
                }
                break;
            case "toggle":
                {
                    tk2dUIToggleControl toggle = Find<tk2dUIToggleControl>(a[1]);
                    // Flips the current state once per command, whatever it was before.
                    toggle.IsOn = !toggle.IsOn;
                    Print("toggled " + PathOf(toggle.transform) + ": " + (toggle.IsOn ? "on" : "off"));
                }
                break;
            case "scroll":
                Scroll(a[1], Float(a[2]));
                break;
            case "send":
                {
                    GameObject go = Find<Transform>(a[1]).gameObject;
                    // With a fourth word, everything after the method name goes as one string
                    // argument; otherwise the method is called with no argument.
                    if (a.Length > 3)
                        go.SendMessage(a[2], Rest(line, 3));
                    else
                        go.SendMessage(a[2]);
                    Print("sent " + a[2] + " to " + PathOf(go.transform));
                }
                break;
            case "resize":
                EngineHost.SetScreenSize(int.Parse(a[1]), int.Parse(a[2]));
                Print("screen " + a[1] + "x" + a[2]);
                break;
            case "pause":
                EngineHost.Pause(true);
                Print("paused");
                break;
            case "resume":
                EngineHost.Pause(false);
                Print("resumed");
                break;
            case "start":
                // The game closed and started again, on this or another data folder (and device
                // id); the accounts server keeps running, as another device would find it.
                EngineHost.Quit();
                if (a.Length > 2)
                    SystemInfo.deviceUniqueIdentifier = a[2];
                Start(a[1], platform);
                Print("started on " + a[1] + " device " + SystemInfo.deviceUniqueIdentifier);
                return;
            case "accounts":
                // The accounts server goes down (keeping its accounts) or comes back on a new port.
                accountsServer.Stop();
                if (a[1] != "off")
                {
                    accountsServer.Start();
                    Environment.SetEnvironmentVariable("GAME_HOSTS", accountsServer.GameHosts(AssetFolder));
                }
                Print("accounts server " + a[1]);
                break;
            case "network":
                // Any word other than "off" counts as on.
                EngineHost.InternetReachable = a[1] != "off";
                Print("network " + (EngineHost.InternetReachable ? "on" : "off"));
                break;
            default:
                Print("unknown command: " + cmd);
                Print(HELP);
                return;
        }
        // Lets 0.1 s of game time pass so that replies and animations to the command begin before
        // the next command is read.
        EngineHost.Run(COMMAND_TIME);
    }

    // ---------------------------------------------------------------- show

    /// <summary>
    /// The screen as text, one item a line: the scene, the panels that are on, every active text
    /// mesh, named sprite and button, and the board with its tiles.
    /// </summary>
    void Show()
    {
        Print("scene " + SceneManager.GetActiveScene().name);
        Print("screen " + Screen.width + "x" + Screen.height + (Screen.fullScreen ? " fullscreen" : ""));
        // SceneMain.Instance is read only while SceneMain is the active scene; during SceneLoad sm
        // stays null and only the object list is printed.
        SceneMain sm = SceneManager.GetActiveScene().name == "SceneMain" ? SceneMain.Instance : null;
        if (sm != null)
        {
            // Panels are found by reflection: each public field of SceneMain whose name starts
            // with TransformPanel and holds an active Transform prints its object name.
            foreach (FieldInfo f in typeof(SceneMain).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Transform panel = f.GetValue(sm) as Transform;
                if (f.Name.StartsWith("TransformPanel") && panel != null && panel.gameObject.activeInHierarchy)
                {
                    Print("panel " + panel.name);
                }
            }
        }
        foreach (GameObject go in EngineHost.AllObjects())
        {
            if (!go.activeInHierarchy)
            {
                continue;
            }
            tk2dTextMesh text = go.GetComponent<tk2dTextMesh>();
            if (text != null && !string.IsNullOrEmpty(text.text))
            {
                // Line breaks become a literal \n so that a multi-line text stays on one output
                // line.
                Print("text " + PathOf(go.transform) + ": " + text.text.Replace("\r\n", "\\n").Replace("\n", "\\n") + Alpha(text.color));
            }
            tk2dBaseSprite sprite = go.GetComponent<tk2dBaseSprite>();
            // Sprites inside a Tile are left out here; the board section lists tiles together with
            // their state.
            if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName) && go.GetComponentInParent<Tile>() == null)
            {
                Print("sprite " + PathOf(go.transform) + ": " + sprite.spriteName + Tint(sprite.color) + Alpha(sprite.color));
            }
            if (go.GetComponent<tk2dUIItem>() != null)
            {
                Print("button " + PathOf(go.transform));
            }
            tk2dUIToggleControl toggle = go.GetComponent<tk2dUIToggleControl>();
            if (toggle != null)
            {
                Print("toggle " + PathOf(go.transform) + ": " + (toggle.IsOn ? "on" : "off"));
            }
            tk2dUIScrollbar bar = go.GetComponent<tk2dUIScrollbar>();
            if (bar != null)
            {
                Print("scrollbar " + PathOf(go.transform) + ": " + bar.Value.ToString("0.00", CultureInfo.InvariantCulture));
            }
            // A scale more than 0.005 away from 1 counts as enlarged or shrunk, which leaves out
            // tiny float noise.
            if (go.GetComponent<tk2dUITextInput>() != null && Mathf.Abs(go.transform.localScale.x - 1) > 0.005f)
            {
                // A field the game shakes (scales up and down) to point at it.
                Print("input " + PathOf(go.transform) + " scale " + go.transform.localScale.x.ToString("0.00", CultureInfo.InvariantCulture));
            }
        }
        if (sm != null && sm.TheBoard != null)
        {
            Board b = sm.TheBoard;
            // Gives one line with the board state in lower case, " hidden" when it is inactive,
            // its counts, its rounded local position, its scale with two decimals, the undo count
            // and the undo list's y.
            Print("board " + b.BoardState.ToString().ToLowerInvariant() + (b.gameObject.activeInHierarchy ? "" : " hidden") +
                  " tiles " + b.NumTilesInBoard + " left " + b.NumTilesLeft + " matches " + b.NumMatches +
                  " at " + Mathf.RoundToInt(b.transform.localPosition.x) + " " + Mathf.RoundToInt(b.transform.localPosition.y) +
                  " scale " + b.transform.localScale.x.ToString("0.00", CultureInfo.InvariantCulture) + " undo " + b.UndoList.Count +
                  " list at " + Mathf.RoundToInt(b.TransformUndoList.localPosition.y));
            foreach (Tile tile in b.BoardList)
            {
                if (tile != null)
                {
                    // A selected or hinted tile shows its tint (locked ones are only darkened).
                    Color c = tile.SpriteTile.color;
                    // The tint is printed only when the colour is not pure white and the tile is
                    // not locked. The "0.##" format drops trailing zeros, so (1, 0.5, 0.25) prints
                    // "tint 1 0.5 0.25".
                    Print("tile " + tile.name + " " + tile.SpriteTile.spriteName + " " + tile.State.ToString().ToLowerInvariant() +
                          (c == Color.white || tile.State == Tile.TILE_STATE.LOCKED ? "" : " tint " + c.r.ToString("0.##", CultureInfo.InvariantCulture) + " " + c.g.ToString("0.##", CultureInfo.InvariantCulture) + " " + c.b.ToString("0.##", CultureInfo.InvariantCulture)));
                }
            }
        }
        // Needs both the music player and the tileset. The texture sizes come from the first
        // material instance of each sprite collection.
        if (sm != null && sm.TheMusicPlayer != null && sm.TheTileset != null)
        {
            // What is heard and the look: the song and volumes, the tileset and background in use.
            AudioSource music = sm.TheMusicPlayer.TheAudioSource;
            Print("music " + (music.clip != null ? music.clip.name : "none") + (music.isPlaying ? " playing" : " stopped") +
                  " volume " + music.volume.ToString("0.00", CultureInfo.InvariantCulture) +
                  " sound volume " + tk2dUIAudioManager.Instance.audioSrc.volume.ToString("0.00", CultureInfo.InvariantCulture));
            Print("images tileset " + sm.TheTileset.ID + " tile " + sm.TheTileset.TileWidth.ToString(CultureInfo.InvariantCulture) + "x" +
                  sm.TheTileset.TileHeight.ToString(CultureInfo.InvariantCulture) + " texture " + Size(sm.ScDataTileset.materialInsts[0].mainTexture) +
                  ", background " + Globals.options.Background + " texture " + Size(sm.ScDataBackground.materialInsts[0].mainTexture));
        }
    }

    static string Size(Texture t)
    {
        // Gives width x height, such as "1024x768", or "none" when no texture is loaded.
        return t != null ? t.width + "x" + t.height : "none";
    }

    /// <summary>A coloured sprite (e.g. a highlighted menu entry) shows its colour.</summary>
    static string Tint(Color c)
    {
        // A channel below 0.995 counts as coloured, so float noise on white prints nothing. For
        // example, (1, 0.8, 0.8) gives " (color 1.00 0.80 0.80)".
        return c.r < 0.995f || c.g < 0.995f || c.b < 0.995f ? " (color " + c.r.ToString("0.00", CultureInfo.InvariantCulture) + " " + c.g.ToString("0.00", CultureInfo.InvariantCulture) + " " + c.b.ToString("0.00", CultureInfo.InvariantCulture) + ")" : "";
    }

    static string Alpha(Color c)
    {
        // Gives " (alpha 0.50)" for half transparency and nothing for an alpha of 0.995 or more.
        return c.a < 0.995f ? " (alpha " + c.a.ToString("0.00", CultureInfo.InvariantCulture) + ")" : "";
    }

    // ---------------------------------------------------------------- input

    void Click(string name)
    {
        // Find throws when no active button matches, and Run turns that into an error line.
        tk2dUIItem item = Find<tk2dUIItem>(name);
        // The pointer is put on the button first, as a real press would.
        Camera cam = Camera.main != null ? Camera.main : UnityEngine.Object.FindObjectOfType<Camera>();
        if (cam != null)
        {
            Input.SetMousePosition(cam.WorldToScreenPoint(item.transform.position));
        }
        item.SimulateClick();
        Print("clicked " + PathOf(item.transform));
    }

    void TapTile(string name)
    {
        SceneMain sm = SceneMain.Instance;
        Tile found = null;
        // The first tile in BoardList order whose name equals the argument or ends with it wins.
        foreach (Tile tile in sm.TheBoard.BoardList)
        {
            if (tile != null && (tile.name == name || tile.name.EndsWith(name)))
            {
                found = tile;
                break;
            }
        }
        if (found == null)
        {
            throw new Exception("no tile " + name);
        }
        // The collider's centre is projected through the game camera, giving the screen pixel that
        // Press then holds down.
        Vector3 p = sm.CameraGame.WorldToScreenPoint(found.TheBoxCollider.bounds.center);
        Press(new Vector3(p.x, p.y, 0), found.name);
    }

    /// <summary>A touch: the button held for two frames at p, then let go (a tap on release).</summary>
    void Press(Vector3 p, string what)
    {
        // Two frames with the button down let the game see the press begin and then stay held.
        Input.SetMousePosition(p);
        Input.SetMouseButton(0, true);
        EngineHost.Frame();
        EngineHost.Frame();
        // The release is not followed by a frame here; the COMMAND_TIME run in Dispatch delivers
        // it.
        Input.SetMouseButton(0, false);
        Print("tapped " + what + " at " + Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y));
    }

    void Drag(Vector2 start, Vector2 delta)
    {
        // The move is split into six equal steps. For example, a delta of 60 30 moves 10 5 per
        // frame.
        const int steps = 6;
        GameObject target = SceneMain.Instance.gameObject;
        Vector2 pos = start;
        // The finger (button) is held through the drag and lifted at its end, as a touch is.
        Input.SetMousePosition(pos);
        Input.SetMouseButton(0, true);
        // Gesture messages go straight to SceneMain's object, alongside the mouse state, so both
        // gesture and pointer handlers see the drag.
        target.SendMessage("OnDrag", new DragGesture { State = GestureRecognitionState.Started, Position = pos, DeltaMove = Vector2.zero });
        EngineHost.Frame();
        for (int i = 0; i < steps; i++)
        {
            pos += delta / steps;
            Input.SetMousePosition(pos);
            target.SendMessage("OnDrag", new DragGesture { State = GestureRecognitionState.InProgress, Position = pos, DeltaMove = delta / steps });
            EngineHost.Frame();
        }
        // Ended is sent and the button lifted without another frame; the COMMAND_TIME run in
        // Dispatch lets the game react.
        target.SendMessage("OnDrag", new DragGesture { State = GestureRecognitionState.Ended, Position = pos, DeltaMove = Vector2.zero });
        Input.SetMouseButton(0, false);
        Print("dragged " + start.x + " " + start.y + " by " + delta.x + " " + delta.y);
    }

    void Pinch(float delta)
    {
        GameObject target = SceneMain.Instance.gameObject;
        // The pinch is centred on the screen, and its full delta is sent in a single InProgress
        // message between Started and Ended.
        Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
        target.SendMessage("OnPinch", new PinchGesture { State = GestureRecognitionState.Started, Position = centre, Delta = 0 });
        EngineHost.Frame();
        target.SendMessage("OnPinch", new PinchGesture { State = GestureRecognitionState.InProgress, Position = centre, Delta = delta });
        EngineHost.Frame();
        target.SendMessage("OnPinch", new PinchGesture { State = GestureRecognitionState.Ended, Position = centre, Delta = 0 });
        Print("pinched " + delta);
    }

    void Scroll(string name, float value)
    {
        // A scrollbar of that name is tried first. If there is none, a scrollable area must match,
        // or Find throws.
        tk2dUIScrollbar bar = TryFind<tk2dUIScrollbar>(name);
        if (bar != null)
        {
            bar.Value = value;
            Print("scrolled " + PathOf(bar.transform) + " to " + bar.Value.ToString(CultureInfo.InvariantCulture));
            return;
        }
        tk2dUIScrollableArea area = Find<tk2dUIScrollableArea>(name);
        area.Value = value;
        Print("scrolled " + PathOf(area.transform) + " to " + area.Value.ToString(CultureInfo.InvariantCulture));
    }

    // ---------------------------------------------------------------- lookup

    /// <summary>The first active object with a T whose name, or path, ends in name.</summary>
    static T TryFind<T>(string name) where T : Component
    {
        // The order AllObjects returns decides which object wins when several match.
        foreach (GameObject go in EngineHost.AllObjects())
        {
            if (!go.activeInHierarchy)
            {
                continue;
            }
            T c = go.GetComponent<T>();
            // The path is built only for objects that carry a T.
            string path = c != null ? PathOf(go.transform) : null;
            // A match is the object's name, its whole path or the tail of its path after a slash,
            // so "ScrollableArea" matches "PanelRightOptions/ScrollableArea".
            if (c != null && (go.name == name || path == name || path.EndsWith("/" + name)))
            {
                return c;
            }
        }
        return null;
    }

    static T Find<T>(string name) where T : Component
    {
        T c = TryFind<T>(name);
        if (c == null)
        {
            throw new Exception("no active " + typeof(T).Name + " named " + name);
        }
        return c;
    }

    /// <summary>The object's path below its root, e.g. "PanelRightStartup/ButtonTutorialMessage".</summary>
    public static string PathOf(Transform t)
    {
        if (t.parent == null)
        {
            return t.name;
        }
        string path = t.name;
        // The loop stops before the root, so the root's name is left out.
        // Main/PanelRightStartup/ButtonTutorialMessage gives
        // "PanelRightStartup/ButtonTutorialMessage", and a root alone gives its own name.
        for (Transform p = t.parent; p.parent != null; p = p.parent)
        {
            path = p.name + "/" + path;
        }
        return path;
    }

    static string Rest(string line, int skipWords)
    {
        string rest = line;
        // Each pass drops leading spaces and then one word. Skipping 2 words of "type
        // inputLoginEmail my pass" leaves "my pass", and skipping more words than there are gives
        // "".
        for (int i = 0; i < skipWords; i++)
        {
            rest = rest.TrimStart();
            int space = rest.IndexOf(' ');
            rest = space < 0 ? "" : rest.Substring(space + 1);
        }
        return rest.Trim();
    }

    static bool IsNumber(string s)
    {
        float f;
        // Uses the invariant culture, so "0.5" is a number in any locale.
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
    }

    static float Float(string s)
    {
        // Invariant culture, so a dot is always the decimal separator; bad text throws a
        // FormatException.
        return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    void Print(string line)
    {
        // Uses '\n' rather than the platform newline, so the output is the same on every system.
        output.Append(line).Append('\n');
    }
}
