/*
 * Checks that, on the Android platform, each UnityBridge job is forwarded as a Java call. The
 * tests read the lines the plug-in writes to the console that Unity.Launch captures. Each test
 * starts with Launch, which clears the static state of the bridge and the settings, so any setting
 * is assigned after it. The expected text is built from three prefixes that separate a static call
 * on the plug-in class, a call through its instance, and a static call on a member path under the
 * instance. Some tests also check the values the bridge returns on this path, such as zero free
 * space and a not-connected player.
 */
using System.Collections.Generic;
using Plugins.NativePlugin;
using UnityEngine;
using Xunit;

/// <summary>
/// The Android bridge forwards each job to the plug-in's Java side, read off the stand-in's output.
/// </summary>
public class AndroidTests
{
    /// <summary>
    /// Prefix of a static call on the Java plug-in class; only init is expected in this form.
    /// </summary>
    private const string Plugin = "[Android] CallStatic com.galbeto.unitybridge.NativePlugin.";
    /// <summary>
    /// Prefix of an instance call; notifier, purchaser and app-update jobs are logged this way.
    /// </summary>
    private const string Instance = "[Android] Call com.galbeto.unitybridge.NativePlugin.instance.";
    /// <summary>
    /// Prefix of a static call on a member path under the instance; initStore and
    /// availableInternalSize appear in this form.
    /// </summary>
    private const string StaticOnInstance = "[Android] CallStatic com.galbeto.unitybridge.NativePlugin.instance.";

    [Fact]
    public void InitHandsOnTheObjectNameAndSettings()
    {
        var output = Unity.Launch(RuntimePlatform.Android);
        // IsDebug is set after Launch because Launch resets the settings' static fields; it
        // becomes the True in the init line.
        NativePluginSettings.IsDebug = true;
        UnityBridge.Init();
        // A line naming the Android plug-in class shows that Init chose it for this platform.
        Assert.Contains("Plugins.NativePlugin.NativePluginAndroid\n", output.ToString());
        // init receives the bridge object's name, the development base URL that the default
        // environment gives, and the debug flag.
        Assert.Contains(Plugin + "init(UnityBridge, https://sm4.galbeto.com/scripts_dev/, True)", output.ToString());
    }

    [Fact]
    public void NotificationsGoToTheNotifier()
    {
        var output = Unity.Launch(RuntimePlatform.Android);
        UnityBridge.PresentLocalNotificationNow("Hi", "Your crops are ready");
        // The delay of 3600 reaches Java unchanged as the third argument.
        UnityBridge.ScheduleLocalNotification("Later", "Come back", 3600);
        UnityBridge.CancelAllLocalNotifications();
        UnityBridge.ClearLocalNotifications();
        Assert.Contains(Instance + "notifier.presentLocalNotificationNow(Hi, Your crops are ready)", output.ToString());
        Assert.Contains(Instance + "notifier.scheduleLocalNotification(Later, Come back, 3600)", output.ToString());
        Assert.Contains(Instance + "notifier.cancelAllLocalNotifications()", output.ToString());
        Assert.Contains(Instance + "notifier.clearLocalNotifications()", output.ToString());
    }

    [Fact]
    public void InitStoreSplitsTheIdsAndDropsSubscriptions()
    {
        var output = Unity.Launch(RuntimePlatform.Android);
        // The public key becomes initStore's first argument.
        NativePluginSettings.PublicKey = "KEY";
        UnityBridge.InitStore("{\"ids\":[{\"id\":\"noads\",\"type\":0},{\"id\":\"gems\",\"type\":1},{\"id\":\"vip\",\"type\":2},{\"id\":\"coins\",\"type\":1}]}");
        // Example: type 0 (noads) goes to the first list, type 1 (gems, coins) goes to the second
        // in input order, and type 2 (vip) is in neither, giving KEY, [noads], [gems, coins].
        Assert.Contains(StaticOnInstance + "initStore(KEY, [noads], [gems, coins])", output.ToString());
    }

    [Fact]
    public void StoreCallsGoToThePurchaser()
    {
        var output = Unity.Launch(RuntimePlatform.Android);
        UnityBridge.InitiatePurchase("gems");
        UnityBridge.RestoreNonConsumablePurchases();
        // Both the product id and the token t1 are forwarded as given.
        UnityBridge.GetNextConsumablePurchase("gems", "t1");
        Assert.Contains(Instance + "purchaser.initiatePurchase(gems)", output.ToString());
        Assert.Contains(Instance + "purchaser.restoreNonConsumablePurchases()", output.ToString());
        Assert.Contains(Instance + "purchaser.getNextConsumablePurchase(gems, t1)", output.ToString());
    }

    [Fact]
    public void StoreIdIsTheAndroidStoreAndFreeSpaceIsAsked()
    {
        var output = Unity.Launch(RuntimePlatform.Android);
        // With no store set, the Android store id is GooglePlay's.
        Assert.Equal((int) NativePlugin.StoreType.GooglePlay, UnityBridge.GetStoreId());
        // Changing AndroidStore changes the storeId that AppVersion serializes; ChinaStore gives
        // 3.
        NativePluginSettings.AndroidStore = NativePlugin.StoreType.ChinaStore;
        Assert.Contains("\"storeId\":3,", new NativePlugin.AppVersion().toJson());
        // The bridge returns 0 here, yet the Java call still carries the app's persistent data
        // path.
        Assert.Equal(0UL, UnityBridge.AvailableInternalSize());
        Assert.Contains(StaticOnInstance + "availableInternalSize(" + Application.persistentDataPath + ")", output.ToString());
    }

    [Fact]
    public void AppUpdateAnswersAtOnceUnlessChecked()
    {
        var output = Unity.Launch(RuntimePlatform.Android);
        int results = 0;
        UnityBridge.onAppUpdateResult = () => results++;
        // With CheckAppUpdate off by default, the callback fires at once and no Java call is made.
        UnityBridge.ShowAppUpdateDialog();
        Assert.Equal(1, results);
        Assert.DoesNotContain("showAppUpdateDialog", output.ToString());

        // Once checking is on, the callback waits for the native OnAppUpdateResult message, which
        // raises the count from 1 to 2.
        NativePluginSettings.CheckAppUpdate = true;
        UnityBridge.ShowAppUpdateDialog();
        Assert.Equal(1, results);
        Assert.Contains(Instance + "showAppUpdateDialog()", output.ToString());
        Unity.Send("OnAppUpdateResult", "later");
        Assert.Equal(2, results);
    }

    [Fact]
    public void VkCallsReachTheSdkAfterInit()
    {
        var output = Unity.Launch(RuntimePlatform.Android);
        // The id and scope become initVk's two arguments.
        NativePluginSettings.VkId = "5551";
        NativePluginSettings.VkScope = "friends";
        UnityBridge.onVkInitialized = r => { };
        UnityBridge.InitVk();
        // Sending OnVkInitialized marks the SDK ready, so the following VK jobs reach Java.
        Unity.Send("OnVkInitialized", "ok");
        UnityBridge.AuthorizeVk();
        UnityBridge.AppRequestVk("invite", "7", "come", "k");
        UnityBridge.JoinGroupVk("42");
        UnityBridge.LogoutVk();
        // Both reads also query Java (isLoggedIn, currentToken); on this path they give false and
        // a null access token.
        Assert.False(UnityBridge.IsLoggedInVk());
        Assert.Null(UnityBridge.accessTokenVk.access_token);
        foreach (string call in new[] { "initVk(5551, friends)", "vksocial.authorize()", "vksocial.sendRequest(invite, 7, come, k)",
                     "vksocial.joinGroup(42)", "vksocial.logout()", "vksocial.isLoggedIn()", "vksocial.currentToken()" })
        {
            // The prefix leaves out the Call or CallStatic marker, so either call kind matches.
            Assert.Contains("com.galbeto.unitybridge.NativePlugin.instance." + call, output.ToString());
        }
    }

    [Fact]
    public void GameServiceCallsCarryTheirArgumentsAndNoPlayerGivesThePlaceholder()
    {
        var output = Unity.Launch(RuntimePlatform.Android);
        UnityBridge.ConnectGameService();
        UnityBridge.UnlockAchievementGameService("first_win");
        UnityBridge.IncrementAchievementGameService("ten_wins", 2);
        UnityBridge.SubmitScoreGameService("best", 1200L);
        UnityBridge.ShowAchievementsUIGameService();
        UnityBridge.ShowLeaderboardUIGameService("best");
        // IsConnectGameService queries Java and yields false here.
        Assert.False(UnityBridge.IsConnectGameService());
        UnityBridge.DisconnectGameService();
        // Reading playerGameService calls getPlayer; with no player, the id is not_connected and
        // the name is empty.
        NativePlugin.Player player = UnityBridge.playerGameService;
        Assert.Equal("not_connected", player.id);
        Assert.Equal(string.Empty, player.name);
        foreach (string call in new[] { "connectGameService()", "gameservice.unlockAchievement(first_win)", "gameservice.incrementAchievement(ten_wins, 2)",
                     "gameservice.submitScore(best, 1200)", "gameservice.showAchievementsUI()", "gameservice.showLeaderboardUI(best)",
                     "isConnectGameService()", "disconnectGameService()", "gameservice.getPlayer()" })
        {
            Assert.Contains("com.galbeto.unitybridge.NativePlugin.instance." + call, output.ToString());
        }
    }
}
