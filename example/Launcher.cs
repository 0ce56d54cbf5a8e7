/*
 * The launcher's start. The scripts are hosted by the engine and their start is the launcher's
 * scene; this does the host's part and no more: it builds that scene through the engine stand-in
 * (stubs/UnityEngine), inactive, wires every field as the scene would, activates it and runs the
 * player loop in real time. Lines typed on standard input act as the user:
 *   click <name> [n]   click the nth active button of that name (the first by default)
 *   hover <name> [n]   move the pointer onto an object; leave <name> [n] moves it off
 *   show               print what is on screen
 *   quit               quit; the end of input quits too
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

static class Launcher
{
    /// <summary>
    /// This is the root of everything Act can reach. The Prefabs holder is built outside it, so the
    /// item and task templates are never found by click or hover.
    /// </summary>
    static readonly GameObject scene = new GameObject("Launcher");

    /// <summary>
    /// The object is parented before its flag is set. An object created active under an inactive
    /// parent still stays inactive in the hierarchy until that parent is switched on.
    /// </summary>
    static GameObject Add(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.SetActive(active);
        return go;
    }

    static TMP_Text Label(string name, Transform parent, string text = null)
    {
        var label = Add(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// When a tooltip is given, the TooltipTrigger goes on the button's own object, so hover and
    /// leave aimed at the button's name target the object that carries the trigger.
    /// </summary>
    static Button MakeButton(string name, Transform parent, Action onClick = null, string tooltip = null)
    {
        var button = Add(name, parent).AddComponent<Button>();
        if (onClick != null) button.onClick.AddListener(onClick);
        if (tooltip != null) button.gameObject.AddComponent<TooltipTrigger>().tooltipText = tooltip;
        return button;
    }

    // A hidden panel with a Message label and its buttons.
    static GameObject Popup(string name, Transform parent, string message, params string[] buttons)
    {
        // The buttons get no listener here. Main looks some of them up through ButtonIn and adds
        // one, but DownloadButton and OK get none from Main.
        GameObject popup = Add(name, parent, false);
        Label("Message", popup.transform, message);
        foreach (string button in buttons) MakeButton(button, popup.transform);
        return popup;
    }

    /// <summary>
    /// With a plain name, Transform.Find looks only at direct children, so these helpers rely on
    /// Popup placing each child straight under the popup. A missing name makes Find return null,
    /// and the GetComponent call then throws.
    /// </summary>
    static TMP_Text Message(GameObject popup) => popup.transform.Find("Message").GetComponent<TMP_Text>();

    static Button ButtonIn(GameObject popup, string name) => popup.transform.Find(name).GetComponent<Button>();

    static void Main()
    {
        // This keeps anything from waking while the fields below are empty. For example,
        // SteamManager.Awake reads txtUsername and userManager; if it ran when the component is
        // added, both would be null, so no persona name would show and UserManager.Initialize
        // would never be called.
        scene.SetActive(false);
        Transform root = scene.transform;
        // Prefabs is never parented to the scene and never activated, so TransactionItem and Task,
        // built under it, stay inactive.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        // Main page and the managers that live as long as the launcher.
        GameObject main = Add("MainPage", root);
        // SteamManager, UserManager, UpdateChecker, SteamSessionController and KillSwitchChecker
        // all sit on this one object under the root rather than under a page, so the page buttons
        // never switch them off.
        GameObject managers = Add("SteamManager", root);
        var steam = managers.AddComponent<SteamManager>();
        steam.txtUsername = Label("txtUsername", main.transform);
        steam.txtCredit = Label("txtCredit", main.transform);
        steam.imgProfilePicture = Add("ProfilePicture", main.transform).AddComponent<Image>();
        steam.privateProfileNote = Add("PrivateProfileNote", main.transform, false);

        var users = managers.AddComponent<UserManager>();
        // The two managers hold each other. SteamManager.Awake hands its Steam ID to this
        // UserManager.
        steam.userManager = users;
        users.steamManager = steam;
        users.giftPopup = Popup("GiftPopup", root, "Welcome! A gift of credits has been added to your account.", "CloseGift");
        ButtonIn(users.giftPopup, "CloseGift").onClick.AddListener(users.CloseGiftPopup);
        users.termsPopup = Popup("TermsPopup", root, "Please read and accept the Terms & Conditions.", "Accept");
        ButtonIn(users.termsPopup, "Accept").onClick.AddListener(users.OnAcceptTermsClicked);

        var updater = managers.AddComponent<UpdateChecker>();
        updater.updatePopup = Popup("UpdatePopup", root, null, "DownloadButton");
        updater.updateText = Message(updater.updatePopup);

        GameObject tipsBox = Add("Tips", main.transform);
        var tips = tipsBox.AddComponent<TipsRotator>();
        tips.canvasGroup = tipsBox.AddComponent<CanvasGroup>();
        tips.tipsText = Label("Tip", tipsBox.transform);
        tips.tips = new[] { "Claim your daily reward every 24 hours.", "Earn credits by completing tasks.", "Your transactions are listed on the Buy Credit page." };

        GameObject tooltipPanel = Add("Tooltip", root);
        var tooltip = Add("TooltipController", root).AddComponent<TooltipController>();
        tooltip.canvasGroup = tooltipPanel.AddComponent<CanvasGroup>();
        tooltip.tooltipTextField = Label("TooltipText", tooltipPanel.transform);
        tooltip.rectTransform = (RectTransform)tooltipPanel.transform;

        var session = managers.AddComponent<SteamSessionController>();
        MakeButton("StartSession", main.transform, session.StartSteamSession, "Show as in-game on Steam");
        MakeButton("StopSession", main.transform, session.StopSteamSession, "Stop showing as in-game");

        // Buy credit page, its transactions popup and item prefab.
        GameObject buy = Add("BuyCreditPage", root, false);
        var buyCredit = buy.AddComponent<BuyCreditScript>();
        buyCredit.steamManager = steam;
        buyCredit.txtUsername = Label("txtUsername", buy.transform);
        buyCredit.txtCredit = Label("txtCredit", buy.transform);
        // The transactions popup lives under the buy page, so it is hidden along with that page
        // whatever its own flag says.
        buyCredit.transactionsPopup = Popup("TransactionsPopup", buy.transform, null, "Close");
        ButtonIn(buyCredit.transactionsPopup, "Close").onClick.AddListener(buyCredit.CloseTransactionsPopup);
        buyCredit.transactionsContent = Add("Content", buyCredit.transactionsPopup.transform).transform;
        MakeButton("Transactions", buy.transform, buyCredit.OpenTransactionsPopup);
        GameObject item = Add("TransactionItem", prefabs.transform);
        var itemUI = item.AddComponent<TransactionItemUI>();
        itemUI.txtDate = Label("Date", item.transform);
        itemUI.txtPack = Label("Pack", item.transform);
        itemUI.txtCredits = Label("Credits", item.transform);
        itemUI.txtSession = Label("Session", item.transform);
        buyCredit.transactionItemPrefab = item;

        // Earn page, its task prefab, spinner, message popup and list.
        GameObject earn = Add("EarnCreditPage", root, false);
        var earnCredit = earn.AddComponent<CreditEarnManager>();
        earnCredit.steamManager = steam;
        earnCredit.txtCredit = Label("txtCredit", earn.transform);
        GameObject list = Add("TaskList", earn.transform);
        list.AddComponent<ScrollRect>();
        list.AddComponent<ShowScrollbarOnHover>().verticalScrollbar = Add("Scrollbar", list.transform).AddComponent<Scrollbar>();
        earnCredit.tasksContentParent = Add("Content", list.transform).transform;
        earnCredit.loadingOverlay = Add("LoadingSpinner", earn.transform, false);
        earnCredit.loadingOverlay.AddComponent<LoadingSpinnerRotator>();
        earnCredit.popupPanel = Popup("MessagePopup", earn.transform, null, "OK");
        earnCredit.popupText = Message(earnCredit.popupPanel);
        earnCredit.popupOkButton = ButtonIn(earnCredit.popupPanel, "OK");
        GameObject task = Add("Task", prefabs.transform);
        foreach (string name in new[] { "Title", "Description", "PlaytimeText" }) Label(name, task.transform);
        MakeButton("ClaimButton", task.transform);
        Add("GameIcon", Add("MaskImage", task.transform).transform).AddComponent<Image>();
        earnCredit.taskPrefab = task;

        GameObject daily = Add("DailyRewardPage", root, false);
        var dailyReward = daily.AddComponent<DailyRewardManager>();
        dailyReward.steamManager = steam;
        dailyReward.txtUsername = Label("txtUsername", daily.transform);
        dailyReward.txtCredit = Label("txtCredit", daily.transform);
        dailyReward.imgProfilePicture = Add("ProfilePicture", daily.transform).AddComponent<Image>();
        dailyReward.claimButton = MakeButton("Claim", daily.transform);
        dailyReward.timerText = Label("Timer", daily.transform);
        dailyReward.messageText = Label("Message", daily.transform);

        GameObject profilePage = Add("ProfilePage", root, false);
        var profile = profilePage.AddComponent<ProfileManager>();
        profile.txtUsername = Label("txtUsername", profilePage.transform);
        profile.txtCredit = Label("txtCredit", profilePage.transform);
        profile.imgProfilePicture = Add("ProfilePicture", profilePage.transform).AddComponent<Image>();
        profile.token = Label("Token", profilePage.transform);

        var kill = managers.AddComponent<KillSwitchChecker>();
        kill.killPopup = Popup("KillPopup", root, null, "CheckAgain");
        ButtonIn(kill.killPopup, "CheckAgain").onClick.AddListener(kill.manualyCheck);
        kill.killMessage = Message(kill.killPopup);
        kill.backMessage = Label("BackMessage", main.transform, "Welcome back!").gameObject;
        // kill.updateMessage is the same popup object as updater.updatePopup, so both components
        // act on one panel.
        kill.updateMessage = updater.updatePopup;
        // MainPage and the buy, earn and daily pages are handed to kill; the profile page is not.
        kill.MainPage = main;
        kill.otherPage = buy;
        kill.otherPage2 = earn;
        kill.otherPage3 = daily;

        // Buttons between the pages; opening the profile page refreshes it.
        GameObject[] pages = { main, buy, earn, daily, profilePage };
        // Each call builds a fresh action that leaves the given page as the only active one in
        // pages. For example, Open(buy) turns buy on and turns main, earn, daily and profilePage
        // off. The manager object and the popups under the root are not in pages and keep their
        // own state.
        Action Open(GameObject page) => () => { foreach (GameObject other in pages) other.SetActive(other == page); };
        MakeButton("BuyCredit", main.transform, Open(buy), "Buy credit packs").transform.position = new Vector3(100, 40, 0);
        MakeButton("EarnCredit", main.transform, Open(earn), "Complete tasks to earn credit").transform.position = new Vector3(250, 40, 0);
        MakeButton("DailyReward", main.transform, Open(daily), "Claim a reward every 24 hours").transform.position = new Vector3(400, 40, 0);
        // Adding the two delegates makes one multicast action that runs its parts in order: the
        // profile page is switched on first, then RefreshProfileUI runs.
        MakeButton("Profile", main.transform, Open(profilePage) + profile.RefreshProfileUI, "Your profile").transform.position = new Vector3(550, 40, 0);
        // Skip(1) leaves out MainPage, so each of the other four pages gets its own Back. Since
        // only one page is active at a time and Named passes over inactive objects, click Back
        // finds only the visible page's button.
        foreach (GameObject page in pages.Skip(1)) MakeButton("Back", page.transform, Open(main));

        scene.SetActive(true);

        // Instance is called here, on the thread that goes on to run Player.Run, before the reader
        // thread starts.
        UnityMainThreadDispatcher dispatcher = UnityMainThreadDispatcher.Instance();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // A blank line splits into an empty array, which Act ignores, and repeated spaces
                // count as one.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // words is declared inside the loop, so each queued action keeps the words of its
                // own line. The reader thread itself never touches the scene.
                dispatcher.Enqueue(() => Act(words));
            }
            // ReadLine returns null at the end of input, so closing standard input queues a quit
            // after the last line read.
            dispatcher.Enqueue(Application.Quit);
        }) { IsBackground = true }.Start();
        Console.WriteLine("Type: click <name> [n], hover <name> [n], leave <name> [n], show, quit");
        Player.Run();
    }

    static void Act(string[] words)
    {
        if (words.Length == 0) return;
        // The optional third word picks the nth match, counting from 1: "click Back 2" skips one
        // match and takes the next. A third word that does not parse, or is 0 or negative, leaves
        // the first match, because Skip with a count below one skips nothing. A number past the
        // last match gives null.
        GameObject target = words.Length < 2 ? null : Named(scene.transform, words[1]).Skip(words.Length > 2 && int.TryParse(words[2], out int n) ? n - 1 : 0).FirstOrDefault();
        // show and quit are tested before the null check, so they need no name. Any other command
        // needs an active match, and click on a match without a Button, such as a label, falls
        // through to the last branch and prints the usage line.
        if (words[0] == "show") Console.Write(Player.Screen());
        else if (words[0] == "quit") Application.Quit();
        else if (target == null) Console.WriteLine("Nothing active named " + (words.Length < 2 ? "?" : words[1]));
        else if (words[0] == "click" && target.GetComponent<Button>() != null) Player.Click(target.GetComponent<Button>());
        else if (words[0] == "hover") Player.PointerEnter(target);
        else if (words[0] == "leave") Player.PointerExit(target);
        else Console.WriteLine("Type: click <name> [n], hover <name> [n], leave <name> [n], show, quit");
    }

    /// <summary>
    /// Walks depth first in child order, yielding a match before its descendants and descending
    /// only into active objects, so anything on a hidden page or popup is skipped together with its
    /// whole subtree. Names repeat across pages (txtCredit, txtUsername, Back), and the n in Act
    /// counts matches in this order.
    /// </summary>
    static IEnumerable<GameObject> Named(Transform parent, string name)
    {
        foreach (Transform child in parent)
            if (child.gameObject.activeInHierarchy)
            {
                if (child.gameObject.name == name) yield return child.gameObject;
                foreach (GameObject found in Named(child, name)) yield return found;
            }
    }
}
