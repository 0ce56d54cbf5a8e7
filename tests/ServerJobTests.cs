/*
 * Tests for the scripts that call the launcher's server, run against a LauncherApi served from
 * data.json, with each script's fields wired by hand. Pages start hidden through Hidden. Open
 * activates the root, waits until SteamManager has written a credit text, then shows the page.
 * Until polls frames while the server thread answers. Several tests then point UNITY_WEB_ORIGIN at
 * a free port that nothing serves, to see how a script reacts when requests fail. Prefabs are
 * built as root objects outside the scene, so the tests that make them destroy them at the end.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The scripts that talk to the launcher's server, against its replacement.
public class ServerJobTests : ServerTest
{
    /// <summary>
    /// userManager stays null unless one is passed; only the first test passes one, to see it
    /// started with the account's id.
    /// </summary>
    SteamManager SteamManager(UserManager users = null)
    {
        var steam = Add("SteamManager").AddComponent<SteamManager>();
        steam.txtUsername = Label("Username");
        steam.txtCredit = Label("Credit");
        steam.userManager = users;
        return steam;
    }

    /// <summary>
    /// The object is added under the still-inactive root and then turned off itself, so it stays
    /// hidden when the root wakes.
    /// </summary>
    GameObject Hidden(string name, GameObject parent = null) { GameObject hidden = Add(name, parent); hidden.SetActive(false); return hidden; }

    // Starts the scene, waits for SteamManager's credit, then opens the page.
    void Open(SteamManager steam, GameObject page)
    {
        root.SetActive(true);
        // A null text means SteamManager has not shown any credit yet.
        Until(() => steam.txtCredit.text != null);
        page.SetActive(true);
    }

    /// <summary>
    /// The rows are taken as they are at this moment; later changes to the content do not alter the
    /// array.
    /// </summary>
    static Transform[] Rows(Transform content) => content.Cast<Transform>().ToArray();

    [Fact]
    public void SteamManagerShowsTheAccountAndItsCreditAndStartsUserManager()
    {
        Serve();
        var users = Add("UserManager").AddComponent<UserManager>();
        SteamManager steam = SteamManager(users);
        root.SetActive(true);
        Until(() => steam.txtCredit.text == "Credit: 500");
        Assert.Equal(SteamId, steam.CurrentSteamID);
        Assert.Equal("Gabe", steam.txtUsername.text);
        Assert.Equal(SteamId, users.steamId);
    }

    [Fact]
    public void SteamManagerWithoutAccountLogsTheFailure()
    {
        // Each ServerTest constructor sets STEAM_ID again, so clearing it here does not reach
        // later tests. Nothing is served, and the failure is expected in the log within 2 frames.
        Environment.SetEnvironmentVariable("STEAM_ID", null);
        SteamManager steam = SteamManager();
        root.SetActive(true);
        Frames(0.1f);
        Assert.Null(steam.CurrentSteamID);
        Assert.Contains("SteamAPI initialization failed", output.ToString());
    }

    [Fact]
    public void UserManagerGreetsANewUserOnceAndAsksForTheTerms()
    {
        Serve();
        var users = Add("UserManager").AddComponent<UserManager>();
        users.steamManager = SteamManager();
        users.giftPopup = Hidden("Gift");
        users.termsPopup = Hidden("Terms");
        root.SetActive(true);

        // This id differs from SteamId, so the server sees a user it has not met before, and both
        // popups come up.
        users.Initialize("76561190000000001");
        Until(() => users.giftPopup.activeSelf && users.termsPopup.activeSelf);
        users.CloseGiftPopup();
        Assert.False(users.giftPopup.activeSelf);
        users.OnAcceptTermsClicked();
        Until(() => !users.termsPopup.activeSelf);

        // The same id a second time gives no popup over 10 frames.
        users.Initialize("76561190000000001");
        Frames(0.5f);
        Assert.False(users.giftPopup.activeSelf || users.termsPopup.activeSelf);
    }

    [Fact]
    public void ProfileCopiesTheSteamManagersProfile()
    {
        Serve();
        SteamManager steam = SteamManager();
        steam.imgProfilePicture = Add("Picture").AddComponent<Image>();
        steam.imgProfilePicture.sprite = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        steam.privateProfileNote = Add("Note");
        steam.userToken = "token-1";
        GameObject page = Add("Profile");
        var profile = page.AddComponent<ProfileManager>();
        profile.txtUsername = Label("Username", page);
        profile.txtCredit = Label("Credit", page);
        profile.imgProfilePicture = Add("Picture", page).AddComponent<Image>();
        profile.token = Label("Token", page);
        root.SetActive(true);
        Until(() => steam.txtCredit.text != null);

        // This runs after SteamManager has its credit, so the profile copies filled-in values.
        profile.RefreshProfileUI();
        Assert.Equal(new[] { "Gabe", "Credit: 500", "token-1" }, new[] { profile.txtUsername.text, profile.txtCredit.text, profile.token.text });
        // The profile shows the same sprite object as SteamManager, not a copy.
        Assert.Same(steam.imgProfilePicture.sprite, profile.imgProfilePicture.sprite);
    }

    [Fact]
    public void BuyCreditShowsCreditAndListsTheTransactions()
    {
        Serve();
        SteamManager steam = SteamManager();
        GameObject page = Hidden("BuyCredit");
        var buy = page.AddComponent<BuyCreditScript>();
        buy.steamManager = steam;
        buy.txtCredit = Label("Credit", page);
        buy.txtUsername = Label("Username", page);
        buy.transactionsPopup = Hidden("Transactions", page);
        buy.transactionsContent = Add("Content", buy.transactionsPopup).transform;
        // The prefab is a root object outside the scene, so the test destroys it itself at the
        // end.
        GameObject item = new GameObject("Item");
        var itemUI = item.AddComponent<TransactionItemUI>();
        itemUI.txtDate = Label("Date", item);
        itemUI.txtPack = Label("Pack", item);
        itemUI.txtCredits = Label("Credits", item);
        itemUI.txtSession = Label("Session", item);
        buy.transactionItemPrefab = item;
        Open(steam, page);
        Until(() => buy.txtCredit.text == "Credit: 500");
        Assert.Equal("Gabe", buy.txtUsername.text);

        // Opening the popup twice must still give two rows: the second opening replaces the first
        // opening's rows rather than adding to them, otherwise Until times out.
        for (int open = 0; open < 2; open++)
        {
            buy.OpenTransactionsPopup();
            Until(() => Rows(buy.transactionsContent).Length == 2);
        }
        var first = Rows(buy.transactionsContent)[0].GetComponent<TransactionItemUI>();
        Assert.Equal(new[] { "2026-11-02", "$5 Pack", "500 credits", "cs_7f3a9c21" }, new[] { first.txtDate.text, first.txtPack.text, first.txtCredits.text, first.txtSession.text });
        buy.CloseTransactionsPopup();
        Assert.False(buy.transactionsPopup.activeSelf);
        UnityEngine.Object.Destroy(item);
    }

    [Fact]
    public void EarnCreditListsTasksPaysEligibleClaimsAndShowsRefusals()
    {
        Serve();
        SteamManager steam = SteamManager();
        GameObject page = Hidden("Earn");
        var earn = page.AddComponent<CreditEarnManager>();
        earn.steamManager = steam;
        earn.txtCredit = Label("Credit", page);
        earn.tasksContentParent = Add("Content", page).transform;
        earn.loadingOverlay = Add("Loading", page);
        earn.popupPanel = Add("Popup", page);
        earn.popupText = Label("Message", earn.popupPanel);
        earn.popupOkButton = Add("OK", earn.popupPanel).AddComponent<Button>();
        // The children are named as the rows are searched below: Title, Description, PlaytimeText,
        // ClaimButton and MaskImage/GameIcon.
        GameObject task = new GameObject("Task");
        foreach (string name in new[] { "Title", "Description", "PlaytimeText" }) Label(name, task);
        Add("ClaimButton", task).AddComponent<Button>();
        Add("GameIcon", Add("MaskImage", task)).AddComponent<Image>();
        earn.taskPrefab = task;
        Open(steam, page);
        // Three tasks are listed, and the loading overlay has gone again.
        Until(() => Rows(earn.tasksContentParent).Length == 3 && !earn.loadingOverlay.activeSelf);
        Transform[] rows = Rows(earn.tasksContentParent);
        // Gives null when the named child is hidden, so a task without a playtime line shows as
        // null.
        TMP_Text Shown(Transform row, string name) => row.Find(name).gameObject.activeSelf ? row.Find(name).GetComponent<TMP_Text>() : null;
        Assert.Equal("Playtime: 2h 30m", Shown(rows[0], "PlaytimeText").text);
        Assert.Equal("Achievements: 20% / Required: 50%", Shown(rows[1], "PlaytimeText").text);
        Assert.Null(Shown(rows[2], "PlaytimeText"));
        Assert.Equal("Follow the launcher's community page.", Shown(rows[2], "Description").text);
        // Each row is an Instantiate copy of the prefab, hence the suffix on its name.
        Assert.Equal("Task(Clone)", rows[0].gameObject.name);
        // The icon arrives after the rows, by a later request, so this waits until its 460 pixel
        // wide texture is set.
        Until(() => rows[0].Find("MaskImage/GameIcon").GetComponent<Image>().sprite?.texture.width == 460);

        // The second task needs 50% of the achievements and the account has 20%, so the claim is
        // refused with a message and the button stays usable.
        Player.Click(rows[1].Find("ClaimButton").GetComponent<Button>());
        Until(() => earn.popupPanel.activeSelf);
        Assert.Equal("Not yet: you have 20% of the 50% achievements required.", earn.popupText.text);
        Assert.True(rows[1].Find("ClaimButton").GetComponent<Button>().interactable);
        Player.Click(earn.popupOkButton);
        Assert.False(earn.popupPanel.activeSelf);

        // The first claim pays 200, taking the credit from 500 to 700. Its row is removed, and the
        // remaining rows are the same objects as before.
        Player.Click(rows[0].Find("ClaimButton").GetComponent<Button>());
        Until(() => earn.txtCredit.text == "Credit: 700");
        Assert.Equal(new[] { rows[1], rows[2] }, Rows(earn.tasksContentParent));

        // Reopening the page against a port with nothing behind it shows the overlay at once, and
        // the overlay hides again when the request fails.
        Environment.SetEnvironmentVariable("UNITY_WEB_ORIGIN", "http://127.0.0.1:" + FreePort());
        page.SetActive(false);
        page.SetActive(true);
        Assert.True(earn.loadingOverlay.activeSelf);
        Until(() => !earn.loadingOverlay.activeSelf);
        UnityEngine.Object.Destroy(task);
    }

    [Fact]
    public void DailyRewardPaysOnceThenCountsDown()
    {
        Serve();
        SteamManager steam = SteamManager();
        GameObject page = Hidden("Daily");
        var daily = page.AddComponent<DailyRewardManager>();
        daily.steamManager = steam;
        daily.txtCredit = Label("Credit", page);
        daily.claimButton = Add("Claim", page).AddComponent<Button>();
        daily.timerText = Label("Timer", page);
        daily.messageText = Label("Message", page);
        Open(steam, page);
        // The button becomes interactable once the server reports that the reward is due.
        Until(() => daily.claimButton.interactable);
        Assert.Equal("Claim your daily Reward now!", daily.timerText.text);
        Player.Click(daily.claimButton);
        Until(() => daily.txtCredit.text == "Credit: 550");
        Assert.Equal("You received 50 credits!", daily.messageText.text);
        // The claim adds 50 to the 500 and restarts a full 24 hour wait.
        Assert.Equal("Claim it again in: 24:00:00", daily.timerText.text);
        Assert.False(daily.claimButton.interactable);

        // Reopening the page reads the wait back from the server, which is now a few seconds into
        // the countdown, and the button stays off.
        page.SetActive(false);
        page.SetActive(true);
        Until(() => daily.timerText.text.StartsWith("Claim it again in: 23:59:5"));
        Assert.False(daily.claimButton.interactable);
    }

    /// <summary>
    /// The three pages and the update message start visible so the test can see them hidden. The
    /// main page starts hidden so the test can see it shown.
    /// </summary>
    KillSwitchChecker KillSwitch()
    {
        var kill = Add("KillSwitch").AddComponent<KillSwitchChecker>();
        kill.killPopup = Hidden("KillPopup");
        kill.killMessage = Label("Message", kill.killPopup);
        kill.backMessage = Add("Back");
        kill.updateMessage = Add("Update");
        kill.otherPage = Add("Page1");
        kill.otherPage2 = Add("Page2");
        kill.otherPage3 = Add("Page3");
        kill.MainPage = Hidden("Main");
        root.SetActive(true);
        return kill;
    }

    [Fact]
    public void KillSwitchBlocksWhenTheAppIsInactiveOrTheServerUnreachable()
    {
        // With appstate.active set to false, the checker shows the maintenance popup, stops time,
        // shows the main page and hides the rest.
        Serve(data => data["appstate"]["active"] = false);
        KillSwitchChecker kill = KillSwitch();
        Until(() => kill.killPopup.activeSelf);
        Assert.Equal("The launcher is closed for maintenance. Please come back later.", kill.killMessage.text);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(kill.MainPage.activeSelf);
        Assert.False(kill.otherPage.activeSelf || kill.otherPage2.activeSelf || kill.otherPage3.activeSelf || kill.updateMessage.activeSelf);

        // The popup is hidden first, so seeing it again proves the manual check raised it with the
        // unreachable message.
        kill.killPopup.SetActive(false);
        Environment.SetEnvironmentVariable("UNITY_WEB_ORIGIN", "http://127.0.0.1:" + FreePort());
        kill.manualyCheck();
        Until(() => kill.killPopup.activeSelf);
        Assert.StartsWith("The application cannot reach the server.", kill.killMessage.text);
    }

    [Fact]
    public void KillSwitchLetsAnActiveAppRun()
    {
        Serve();
        KillSwitchChecker kill = KillSwitch();
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // One real second of frames with the app active gives no popup, and the time scale stays
        // at 1.
        Until(() => clock.ElapsedMilliseconds > 1000);
        Assert.False(kill.killPopup.activeSelf);
        Assert.Equal(1f, Time.timeScale);
    }

    UpdateChecker Updater()
    {
        var updater = Add("UpdateChecker").AddComponent<UpdateChecker>();
        updater.updatePopup = Hidden("UpdatePopup");
        updater.updateText = Label("Text", updater.updatePopup);
        Add("DownloadButton", updater.updatePopup).AddComponent<Button>();
        root.SetActive(true);
        return updater;
    }

    [Fact]
    public void UpdateCheckerOffersANewerVersionAndItsDownload()
    {
        // A version newer than the one the launcher has brings up the popup.
        Serve(data => data["version"]["version"] = "1.2.0");
        UpdateChecker updater = Updater();
        Until(() => updater.updatePopup.activeSelf);
        Assert.StartsWith("A new version (1.2.0) is available.", updater.updateText.text);

        // The click logs the download address through OpenURL and quits the application.
        Player.Click(updater.updatePopup.transform.Find("DownloadButton").GetComponent<Button>());
        Assert.Contains("OpenURL: https://launcher-api.example/download/launcher-setup.exe", output.ToString());
        Assert.True(Player.quitting);
    }

    [Fact]
    public void UpdateCheckerStaysQuietOnTheSameVersion()
    {
        Serve();
        UpdateChecker updater = Updater();
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // With the version left as data.json has it, one real second passes with no popup.
        Until(() => clock.ElapsedMilliseconds > 1000);
        Assert.False(updater.updatePopup.activeSelf);
    }
}
