// The host: plays Unity's part and no more. It creates the managers that outlive the scene, builds the
// game scene as Unity would load it (every inspector reference filled), runs the loop and carries out
// the user's commands. No scene file is written.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Facebook.Unity;
using GAF.Core;
using NiobiumStudios;
using PlayFab;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;

public static class Host
{
    /// <summary>
    /// True between a pause command and a resume command. While it is set, Frame runs no engine
    /// frames and wait sleeps in real time.
    /// </summary>
    static bool paused;
    /// <summary>
    /// Set by the quitting handler that Start registers. Command returns its negation, so input
    /// stops after any command during which the game quit.
    /// </summary>
    static bool quit;

    /// <summary>A launch of the game: a fresh world, the managers, then the game scene.</summary>
    public static void Start(bool online = true, bool tablet = false, RuntimePlatform platform = RuntimePlatform.Android)
    {
        // All services and the Game statics are reset before any manager exists, so each Start
        // begins from a fresh world even when run twice in one process.
        Engine.Reset();
        PlayFabClientAPI.Reset();
        FB.Reset();
        PhotonNetwork.Reset();
        Advertisement.Reset();
        Game.giveRewardCredits = Game.WildCardInviteAndEarnCredit = Game.WildCardShareAndEarnCredit = false;
        Game.canShowRewardAd = Game.didCheckForReward = false;
        Game.playerLevel = 0;
        paused = quit = false;
        Application.quitting += () => quit = true;
        // The tablet size is 4:3 (1.33) and the phone size 16:9 (1.78), on either side of the 1.5
        // aspect that Game.isTablet checks.
        Screen.SetResolution(tablet ? 2048 : 1920, tablet ? 1536 : 1080, true);
        Application.platform = platform;

        Manager<FacebookManager>(m =>
        {
            m.gameName = "Bingo";
            m.facebookAppURL = "https://fb.me/bingo-game";
            m.appAccessToken = "local-app-token";
        });
        Manager<IOSManager>(m =>
        {
            m.appURL = "https://apps.apple.com/app/id0000000000";
            m.localNotificationMessage = "Your free credits are waiting. Come back and play!";
        });
        Manager<PlayFabManager>(m => { });
        Manager<PhotonManager>(m =>
        {
            m.gameObject.AddComponent<PhotonView>();
            m.aiPlayFabIDs = new[] { "AI000001", "AI000002", "AI000003", "AI000004", "AI000005" };
        });
        Manager<CurrencyManager>(m => { });
        Manager<SoundManager>(m => m.clips = Enum.GetNames(typeof(AudioClips)).Select(n => AudioClip.Create(n, 44100, 1, 44100, false)).ToArray());
        Manager<AdsManager>(m => { });
        Manager<DialogBox>(m =>
        {
            // Fill puts every child directly under the manager. These moves nest the labels and
            // the No button in the dialog panel, and the loading label in the loading panel, so
            // hiding a panel hides its contents.
            foreach (Component c in new Component[] { m.titleLabel, m.messageLabel, m.yesButtonLabel, m.noButtonLabel, m.noButton.transform })
                c.transform.parent = m.dialogPanel.transform;
            m.loadingLabel.transform.parent = m.loadingPanel.transform;
        });
        Manager<DailyRewardsInterface>(m => { });

        // The builder keeps the online flag and runs on load. The single Step afterwards runs a
        // first frame before any command is read.
        SceneManager.AddSceneBuilder(Game.gameSceneName, () => BuildGameScene(online));
        SceneManager.LoadScene(Game.gameSceneName);
        Engine.Step();
    }

    /// <summary>
    /// The object stays inactive while Fill and configure run, so the component's Awake, which may
    /// use the filled references, waits until SetActive(true).
    /// </summary>
    static void Manager<T>(Action<T> configure) where T : MonoBehaviour
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T manager = go.AddComponent<T>();
        Fill(manager);
        configure(manager);
        go.SetActive(true);
    }

    /// <summary>
    /// Fills every empty inspector reference: a child named after the field holding the field's
    /// component (its own references filled too), or a blank sprite named after the field.
    /// </summary>
    static void Fill(Component owner)
    {
        foreach (FieldInfo f in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            // Fields already holding a live object are kept. For non-object fields such as
            // strings, numbers and arrays, as gives null; they then match no branch below and are
            // left unchanged.
            if (f.GetValue(owner) as UnityEngine.Object)
                continue;
            if (f.FieldType == typeof(Sprite))
            {
                // The sprite is named after the field, so ScreenText shows it as [fieldName].
                Sprite sprite = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.zero);
                sprite.name = f.Name;
                f.SetValue(owner, sprite);
            }
            else if (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType))
            {
                GameObject child = new GameObject(f.Name);
                // Children hang under the owner, so they are active only while it is, and
                // ScreenText lists them beneath it.
                child.transform.parent = owner.transform;
                if (f.FieldType == typeof(GameObject))
                    f.SetValue(owner, child);
                else if (f.FieldType == typeof(Transform))
                    f.SetValue(owner, child.transform);
                else
                {
                    Component c = child.AddComponent(f.FieldType);
                    f.SetValue(owner, c);
                    // Only component types from GameManager's assembly are filled in turn; other
                    // types keep what AddComponent gave them.
                    if (f.FieldType.Assembly == typeof(GameManager).Assembly)
                        Fill(c);
                }
            }
        }
    }

    /// <summary>What loading the game scene does in Unity: its objects, references and inspector values.</summary>
    static void BuildGameScene(bool online)
    {
        // The root stays inactive until the end, as in Manager, so GameManager's Awake sees the
        // whole hierarchy and every value set below.
        GameObject root = new GameObject("GameManager");
        root.SetActive(false);
        GameManager gm = root.AddComponent<GameManager>();
        Fill(gm);
        gm.onlineMultiplayerEnabled = online;
        gm.maxWinners = 3;
        gm.playStoreDevID = "0000000000";
        gm.coinsLabel.text = "0";
        gm.creditsLabel.text = "0";
        gm.ballSpawner.enabled = false;
        // These fields are GameObjects, so Fill made bare children; each one gets the movie clip
        // component here.
        foreach (GameObject clip in new[] { gm.levelUpAnimation, gm.levelUpAnimationBannerAnimation, gm.xpUpdateAnimation, gm.coinsAddAnimation, gm.coinsSubtractAnimation,
            gm.creditAddAnimation, gm.creditSubtractAnimation, gm.boosterAddAnimation, gm.boosterSubtractAnimation })
            clip.AddComponent<GAFMovieClip>();
        foreach (GameObject particles in new[] { gm.star1Clip, gm.star2Clip, gm.star3Clip, gm.wildCardParticle })
            particles.AddComponent<ParticleSystem>();
        gm.standingScreenScrollView.gameObject.AddComponent<UIPanel>();
        gm.playersTransParent.gameObject.AddComponent<UIScrollView>();

        // Fill leaves the cell arrays null because arrays are not filled. The 25 cells are made
        // here row by row, each child carrying both the label and the sprite of its cell.
        Card card = gm.cardPrefab.AddComponent<Card>();
        Fill(card);
        card.cellLabels = new UILabel[25];
        card.cellSprites = new UI2DSprite[25];
        for (int i = 0; i < 25; i++)
        {
            GameObject cell = new GameObject("Cell_" + i);
            cell.transform.parent = card.transform;
            card.cellLabels[i] = cell.AddComponent<UILabel>();
            card.cellSprites[i] = cell.AddComponent<UI2DSprite>();
        }
        Fill(gm.opponentPrefab.AddComponent<Player>());
        gm.opponentPrefab.AddComponent<UIDragScrollView>();

        // Phones show two cards at a time: the third and fourth wait 900 units below the first two.
        Layout(gm.cardOnePhonePositions, 1, 1f, false);
        Layout(gm.cardTwoPhonePositions, 2, 0.9f, false);
        Layout(gm.cardThreePhonePositions, 3, 0.9f, true);
        Layout(gm.cardFourPhonePositions, 4, 0.9f, true);
        Layout(gm.cardOneTabPositions, 1, 1f, false);
        Layout(gm.cardTwoTabPositions, 2, 0.8f, false);
        Layout(gm.cardThreeTabPositions, 3, 0.6f, false);
        Layout(gm.cardFourTabPositions, 4, 0.6f, false);
        // The panels' own children, and the panels that the scene starts with hidden.
        Parent(gm.topPanel, gm.xpLabel, gm.xpProgressBar, gm.coinsLabel, gm.creditsLabel, gm.boostersLabel);
        Parent(gm.pauseScreen, gm.pauseScreenButtonsGrid, gm.settingsMusicToggleSprite, gm.settingsFxToggleSprite);
        Parent(gm.pauseScreenButtonsGrid, gm.linkFacebookButton);
        Parent(gm.statsScreen, gm.statsScreenTitleLabel, gm.levelStatLabel, gm.winsStatLabel, gm.gamesPlayedStatLabel, gm.cardsPlayedStatLabel, gm.coinsSpentStatLabel);
        Parent(gm.giftRecievedPanel, gm.giftRecievedPanelText);
        Parent(gm.NumberPanelObject, gm.ballSpawner);
        Parent(gm.wildCardObjectsParentRoot, gm.wildCardObjectsParent, gm.useWildCardSprite, gm.wildCardLoader, gm.getBoostersButton);
        Parent(gm.wildCardObjectsParent, gm.star1Sprite, gm.star2Sprite, gm.star3Sprite);
        gm.winPatternScreen.SetActive(false);
        gm.NumberPanelObject.SetActive(false);
        gm.refNumberPanel.SetActive(false);
        root.SetActive(true);
    }

    static void Parent(UnityEngine.Object panel, params UnityEngine.Object[] children)
    {
        Transform parent = panel is GameObject g ? g.transform : ((Component)panel).transform;
        foreach (UnityEngine.Object child in children)
            (child is GameObject c ? c.transform : ((Component)child).transform).parent = parent;
    }

    /// <summary>
    /// Without pairs, x = i % 2 * 500 minus 250 when count &gt; 1, and y = -(i / 2) * 500. So one
    /// card sits at (0,0), and three cards at (-250,0), (250,0) and (-250,-500). With pairs, the
    /// row step is 900, so four cards give (-250,0), (250,0), (-250,-900) and (250,-900).
    /// </summary>
    static void Layout(CardsGridPosition grid, int count, float scale, bool pairs)
    {
        grid.positions = new Transform[count];
        for (int i = 0; i < count; i++)
        {
            GameObject slot = new GameObject("Position_" + (i + 1));
            slot.transform.parent = grid.transform;
            slot.transform.localPosition = pairs ? new Vector3(i % 2 * 500 - 250, -(i / 2) * 900, 0) : new Vector3(i % 2 * 500 - 250 * Math.Min(1, count - 1), -(i / 2) * 500, 0);
            slot.transform.localScale = new Vector3(scale, scale, 1);
            grid.positions[i] = slot.transform;
        }
    }

    /// <summary>Carries out one command line; false when the game should end.</summary>
    public static bool Command(string line)
    {
        // Repeated spaces are dropped, so a blank line does nothing and reading goes on.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return true;
        switch (words[0])
        {
            case "quit":
                return false;
            case "wait":
                float seconds = float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
                // While paused the engine does not advance: "wait 2" only sleeps 2000 ms.
                if (paused)
                    Thread.Sleep((int)(seconds * 1000));
                else
                    Engine.Run(seconds);
                break;
            case "key":
                // The KeyCode name must match exactly, as in "key Escape"; a key-up and one frame
                // follow.
                Input.SimulateKeyUp((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                Frame();
                break;
            case "scroll":
                Input.SimulateScroll(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
                Frame();
                break;
            case "swipe":
                Swipe(words[1] == "up" ? 100 : -100);
                break;
            case "pause":
            case "resume":
                // Both words share this branch. The flag is set first, so a pause sends
                // OnApplicationPause(true) and runs no frame, while a resume clears the flag and
                // runs one.
                paused = words[0] == "pause";
                foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
                    go.SendMessage("OnApplicationPause", paused);
                Frame();
                break;
            case "screen":
                Console.WriteLine(ScreenText());
                break;
            default:
                Tap(words[0], words.Skip(1).ToArray());
                Frame();
                break;
        }
        return !quit;
    }

    static void Frame()
    {
        if (!paused)
            Engine.Step();
    }

    /// <summary>A finger put down mid-screen, moved up or down, and lifted: one frame each.</summary>
    static void Swipe(float dy)
    {
        Vector2 start = new Vector2(Screen.width / 2, Screen.height / 2);
        Input.SimulateTouches(new Touch { phase = TouchPhase.Began, position = start });
        Frame();
        Input.SimulateTouches(new Touch { phase = TouchPhase.Moved, position = new Vector2(start.x, start.y + dy) });
        Frame();
        Input.SimulateTouches(new Touch { phase = TouchPhase.Ended, position = new Vector2(start.x, start.y + dy) });
        Frame();
    }

    /// <summary>A tap: the public method of that name on the active object of that name.</summary>
    public static void Tap(string target, params string[] args)
    {
        // The name splits at the last dot, so "A.B.Yes" looks for object "A.B" and method "Yes". A
        // word with no dot is reported as an unknown command.
        int dot = target.LastIndexOf('.');
        // GameObject.Find returns only active objects, so the buttons of a hidden panel can't be
        // tapped.
        GameObject go = dot < 0 ? null : GameObject.Find(target.Substring(0, dot));
        string methodName = target.Substring(dot + 1);
        if (go == null)
        {
            Console.WriteLine(dot < 0 ? "Unknown command " + target : "No active object named " + target.Substring(0, dot));
            return;
        }
        // Components are tried in order. The first one with a public method of that name whose
        // parameter count fits the arguments (optional ones counting) is used, and only its first
        // such method runs.
        foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>())
        {
            MethodInfo m = b.GetType().GetMethods().FirstOrDefault(x => x.Name == methodName && x.GetParameters().Count(p => !p.IsOptional) <= args.Length && x.GetParameters().Length >= args.Length);
            if (m == null)
                continue;
            ParameterInfo[] ps = m.GetParameters();
            // Missing trailing arguments take their defaults. Enums parse by member name, and
            // other types through Convert; "DialogBox.Yes" needs no arguments.
            object[] values = ps.Select((p, i) => i >= args.Length ? p.DefaultValue
                : p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i])
                : Convert.ChangeType(args[i], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            try
            {
                m.Invoke(b, values);
            }
            catch (TargetInvocationException e)
            {
                Engine.exceptions.Add(e.InnerException);
                Console.WriteLine(e.InnerException);
            }
            return;
        }
        Console.WriteLine("No method " + methodName + " on " + go.name);
    }

    /// <summary>
    /// What the screen shows: the active objects with their labels' text and sprites' names, and the
    /// panels and buttons. A card's cells come five to a line, a daubed cell marked with *; a player's
    /// row comes on one line.
    /// </summary>
    public static string ScreenText()
    {
        List<string> lines = new List<string>();
        if (GameManager.instance)
            lines.Add("State: " + GameManager.instance.currentGameState);
        // Each walk starts from a root object, and Describe indents two spaces per level.
        foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.transform.parent == null))
            Describe(go.transform, 0, lines);
        return string.Join("\n", lines);
    }

    static void Describe(Transform t, int depth, List<string> lines)
    {
        // An inactive object hides its whole subtree.
        if (!t.gameObject.activeSelf)
            return;
        UILabel label = t.GetComponent<UILabel>();
        UI2DSprite sprite = t.GetComponent<UI2DSprite>();
        // This is the label text followed by the sprite's name in brackets. A sprite alone gives "
        // [name]", which is trimmed to "[name]" when listed.
        string text = (label != null && label.text != "" ? label.text : "") + (sprite != null && sprite.sprite2D ? " [" + sprite.sprite2D.name + "]" : "");
        Player player = t.GetComponent<Player>();
        if (player != null)
        {
            // A player shows as one line, name | cards | rank, and its children are not listed.
            lines.Add(new string(' ', depth * 2) + "Player: " + player.nameLabel.text + " | " + player.cardsCountLabel.text + " | " + player.rankLabel.text);
            return;
        }
        if (t.GetComponent<Card>() != null)
        {
            Card card = t.GetComponent<Card>();
            lines.Add(new string(' ', depth * 2) + t.name);
            for (int row = 0; row < 5; row++)
                lines.Add(new string(' ', depth * 2 + 2) + string.Join(" ", Enumerable.Range(row * 5, 5).Select(i => card.cellLabels[i].text.PadLeft(4) + (card.daubed[i] ? "*" : " "))));
            return;
        }
        if (text != "")
            lines.Add(new string(' ', depth * 2) + t.name + ": " + text.Trim());
        else if (new[] { "Menu", "Screen", "Panel", "Button", "canvas", "Store", "Tab" }.Any(t.name.EndsWith))
            lines.Add(new string(' ', depth * 2) + t.name);
        foreach (Transform child in t)
            Describe(child, depth + 1, lines);
    }
}
