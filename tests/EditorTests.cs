/*
 * Runs the bridge on the Linux editor platform. There, the editor plug-in answers most jobs
 * itself, and native answers arrive through Unity.Send as messages to the UnityBridge object. Each
 * test assigns the bridge's static callbacks, calls a job, then sends native messages. It checks
 * which callbacks fired, in what order, and with what parsed data. The editor answers seen here
 * are immediate failures carrying "stub", an empty restore list, zero free space and a fixed VK
 * token once initialized.
 */
using System.Collections.Generic;
using Plugins.NativePlugin;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The jobs on the editor path, native answers delivered as native code does.
/// </summary>
public class EditorTests
{
    [Fact]
    public void FirstUseStartsTheBridgeWithTheEditorPlugin()
    {
        // Before Init no UnityBridge object exists, so Find gives null and differs from the object
        // Init creates.
        var output = Unity.Launch(RuntimePlatform.LinuxEditor);
        GameObject before = GameObject.Find("UnityBridge");
        UnityBridge.Init();
        GameObject bridge = GameObject.Find("UnityBridge");
        Assert.NotSame(before, bridge);
        Assert.NotNull(bridge.GetComponent<UnityBridge>());
        // Init selected the editor plug-in, which is logged by its class name.
        Assert.Contains("Plugins.NativePlugin.NativePluginEditor\n", output.ToString());
        // The same object is still found after a scene load, so the bridge outlives scene changes.
        SceneManager.LoadScene("Level2");
        Assert.Same(bridge, GameObject.Find("UnityBridge"));
    }

    [Fact]
    public void NotifierResultReachesTheEvent()
    {
        Unity.Launch(RuntimePlatform.LinuxEditor);
        UnityBridge.Init();
        string result = null;
        // Listeners on the component's event receive the message payload unchanged.
        GameObject.Find("UnityBridge").GetComponent<UnityBridge>().notifierDidFinishWithResult.AddListener(r => result = r);
        Unity.Send("NotifierDidFinishWithResult", "shown");
        Assert.Equal("shown", result);
    }

    [Fact]
    public void StoreStartFillsProductsAndAFailureEmptiesThem()
    {
        Unity.Launch(RuntimePlatform.LinuxEditor);
        int failures = 0;
        NativePlugin.Purchase[] purchases = null;
        UnityBridge.onStoreInitializeFailed = () => failures++;
        UnityBridge.onStoreInitialized = p => purchases = p;
        // In the editor, InitStore fails at once, calling onStoreInitializeFailed before any
        // native message.
        UnityBridge.InitStore("{\"ids\":[{\"id\":\"gems\",\"type\":1}]}");
        Assert.Equal(1, failures);

        // The products in the JSON fill UnityBridge.products, and its purchases go to
        // onStoreInitialized; 0.99 and 5 are parsed into numeric fields.
        Unity.Send("OnStoreInitialized", "{\"products\":[{\"productId\":\"gems\",\"price_amount\":0.99}],\"purchases\":[{\"orderId\":\"o1\",\"time\":5}]}");
        Assert.Equal("gems", UnityBridge.products[0].productId);
        Assert.Equal(0.99f, UnityBridge.products[0].price_amount);
        Assert.Equal(5, purchases[0].time);

        // A failure message empties products and calls the failure callback again, making the
        // count 2.
        Unity.Send("OnStoreInitializeFailed", "billing unavailable");
        Assert.Empty(UnityBridge.products);
        Assert.Equal(2, failures);
    }

    [Fact]
    public void PurchaseFailsInTheEditorAndNativeAnswersAreParsed()
    {
        Unity.Launch(RuntimePlatform.LinuxEditor);
        var errors = new List<string>();
        NativePlugin.Purchase purchase = default;
        UnityBridge.onPurchaseFailed = errors.Add;
        UnityBridge.onPurchaseHacked = e => errors.Add("hacked " + e);
        UnityBridge.onPurchaseProcessingResult = p => purchase = p;
        // In the editor, InitiatePurchase fails at once with "stub", which comes first in errors.
        UnityBridge.InitiatePurchase("gems");
        Unity.Send("OnPurchaseHacked", "bad signature");
        // The processing result is JSON parsed into a Purchase, and its orderId and token are
        // checked.
        Unity.Send("OnPurchaseProcessingResult", "{\"orderId\":\"o2\",\"productId\":\"gems\",\"token\":\"t\"}");
        Assert.Equal(new[] { "stub", "hacked bad signature" }, errors);
        Assert.Equal("o2", purchase.orderId);
        Assert.Equal("t", purchase.token);
    }

    [Fact]
    public void RestoreGivesAnEmptyListInTheEditorAndTheNativeList()
    {
        Unity.Launch(RuntimePlatform.LinuxEditor);
        var restored = new List<NativePlugin.Purchase[]>();
        var answers = new List<string>();
        UnityBridge.onPurchasesNonConsumableRestored = restored.Add;
        UnityBridge.onPurchaseRestored = answers.Add;
        UnityBridge.onPurchaseRestoreFailed = e => answers.Add("failed " + e);
        // In the editor, restore answers at once with an empty array, which becomes restored[0];
        // the native list sent next becomes restored[1].
        UnityBridge.RestoreNonConsumablePurchases();
        Unity.Send("OnPurchasesNonConsumableRestored", "{\"purchases\":[{\"productId\":\"noads\"}]}");
        // Restored and failed messages pass their text through unparsed.
        Unity.Send("OnPurchaseRestored", "noads");
        Unity.Send("OnPurchaseRestoreFailed", "cancelled");
        Assert.Empty(restored[0]);
        Assert.Equal("noads", restored[1][0].productId);
        Assert.Equal(new[] { "noads", "failed cancelled" }, answers);
    }

    [Fact]
    public void NextConsumableFailsInTheEditorAndTheNativeOneIsParsed()
    {
        Unity.Launch(RuntimePlatform.LinuxEditor);
        string error = null;
        NativePlugin.Purchase next = default;
        UnityBridge.onPurchaseGetNextFailed = e => error = e;
        UnityBridge.onPurchaseGetNextResult = p => next = p;
        // In the editor, the job fails at once with "stub"; a later native result is still parsed
        // into a Purchase.
        UnityBridge.GetNextConsumablePurchase("gems", "t1");
        Assert.Equal("stub", error);
        Unity.Send("OnPurchaseGetNextResult", "{\"productId\":\"gems\",\"token\":\"t2\"}");
        Assert.Equal("t2", next.token);
    }

    [Fact]
    public void StoreIdAndAppVersion()
    {
        Unity.Launch(RuntimePlatform.LinuxEditor);
        // The editor's store id is 0, and AppVersion serializes it along with version 1.0.
        Assert.Equal(0, UnityBridge.GetStoreId());
        string json = new NativePlugin.AppVersion().toJson();
        Assert.Contains("\"storeId\":0,", json);
        Assert.Contains("\"version\":\"1.0\"", json);
        // Parsing fills only the fields present in the JSON, so version stays null.
        var parsed = new NativePlugin.AppVersion("{\"storeId\":2,\"url\":\"https://store/app\"}");
        Assert.Equal(2, parsed.storeId);
        Assert.Equal("https://store/app", parsed.url);
        Assert.Null(parsed.version);
    }

    [Fact]
    public void FreeSpaceIsTheEditorsZero()
    {
        Unity.Launch(RuntimePlatform.LinuxEditor);
        Assert.Equal(0UL, UnityBridge.AvailableInternalSize());
    }

    [Fact]
    public void VkWrappersOpenOnlyBetweenInitAndAFailedInit()
    {
        Unity.Launch(RuntimePlatform.LinuxEditor);
        var calls = new List<string>();
        UnityBridge.onVkInitialized = r => calls.Add("initialized " + r);
        UnityBridge.onVkInitializeFailed = e => calls.Add("init failed " + e);
        UnityBridge.onVkAuthorizeFailed = () => calls.Add("authorize failed");
        UnityBridge.onVkRequestResult = r => calls.Add("request result");
        UnityBridge.onVkRequestFailed = e => calls.Add("request " + e);
        UnityBridge.onVkGroupJoined = () => calls.Add("joined");
        UnityBridge.onVkGroupJoinFailed = e => calls.Add("join " + e);
        // Runs the three VK jobs, whose callbacks show whether the SDK counts as initialized.
        void UseVk()
        {
            UnityBridge.AuthorizeVk();
            UnityBridge.AppRequestVk("invite", "7", "come", "k");
            UnityBridge.JoinGroupVk("42");
        }

        // Before initialization, authorize fails with no reason, and request and join fail with
        // "vksdk not initialized".
        UseVk();
        Assert.Null(UnityBridge.accessTokenVk.access_token);
        Unity.Send("OnVkInitialized", "ok");
        // After OnVkInitialized, request and join succeed while authorize still reports failure,
        // and the token reads user 1 with editor_token.
        UseVk();
        Assert.Equal("1", UnityBridge.accessTokenVk.user_id);
        Assert.Equal("editor_token", UnityBridge.accessTokenVk.access_token);
        // A failed init closes the jobs again, giving the same three failures as before init.
        Unity.Send("OnVkInitializeFailed", "no network");
        UseVk();
        Assert.False(UnityBridge.IsLoggedInVk());
        Assert.Equal(new[] {
            "authorize failed", "request vksdk not initialized", "join vksdk not initialized",
            "initialized ok", "authorize failed", "request result", "joined",
            "init failed no network",
            "authorize failed", "request vksdk not initialized", "join vksdk not initialized" }, calls);
    }

    [Fact]
    public void VkNativeAnswersAreParsed()
    {
        Unity.Launch(RuntimePlatform.LinuxEditor);
        var calls = new List<string>();
        UnityBridge.onVkInitialized = calls.Add;
        UnityBridge.onVkAuthorized = t => calls.Add(t.user_id + " " + t.access_token + " " + t.created);
        UnityBridge.onVkAuthorizeFailed = () => calls.Add("authorize failed");
        UnityBridge.onVkRequestResult = calls.Add;
        UnityBridge.onVkRequestFailed = calls.Add;
        UnityBridge.onVkGroupJoined = () => calls.Add("joined");
        UnityBridge.onVkGroupJoinFailed = calls.Add;
        // In the editor, InitVk answers onVkInitialized with "stub", the first entry.
        UnityBridge.InitVk();
        // The authorized JSON becomes a token whose created field is the number 12.
        Unity.Send("OnVkAuthorized", "{\"user_id\":\"9\",\"access_token\":\"abc\",\"created\":12}");
        Unity.Send("OnVkAuthorizeFailed", "cancelled");
        // The request result is forwarded as raw JSON text, not parsed.
        Unity.Send("OnVkRequestResult", "{\"ok\":1}");
        Unity.Send("OnVkRequestFailed", "denied");
        // This message has no payload, so Send passes null.
        Unity.Send("OnVkGroupJoined");
        Unity.Send("OnVkGroupJoinFailed", "banned");
        Assert.Equal(new[] { "stub", "9 abc 12", "authorize failed", "{\"ok\":1}", "denied", "joined", "banned" }, calls);
    }

    [Fact]
    public void GameServiceInTheEditor()
    {
        Unity.Launch(RuntimePlatform.LinuxEditor);
        var calls = new List<string>();
        UnityBridge.onGameServiceConnectFailed = calls.Add;
        UnityBridge.onGameServiceConnected = p => calls.Add("connected " + p.id + " " + p.name);
        UnityBridge.onAchievementUnlocked = () => calls.Add("unlocked");
        // In the editor, connecting fails at once with "stub", and the player id reads editor
        // while IsConnectGameService stays false.
        UnityBridge.ConnectGameService();
        Assert.Equal("editor", UnityBridge.playerGameService.id);
        Assert.False(UnityBridge.IsConnectGameService());
        // The connected message's JSON is parsed into the player's id and name.
        Unity.Send("OnGameServiceConnected", "{\"id\":\"p1\",\"name\":\"Ann\"}");
        Unity.Send("OnGameServiceConnectFailed", "signed out");
        // onAchievementUnlocked takes no argument, so the achievement id that was sent is not
        // passed on.
        Unity.Send("OnAchievementUnlocked", "first_win");
        Assert.Equal(new[] { "stub", "connected p1 Ann", "signed out", "unlocked" }, calls);
    }

    [Fact]
    public void FacebookCallsStartTheBridgeAndDoNothing()
    {
        var output = Unity.Launch(RuntimePlatform.LinuxEditor);
        UnityBridge.InitFb("fb1");
        // The only output is the plug-in name logged when the bridge starts, so InitFb and
        // AuthorizeFb write nothing.
        Assert.Equal("Plugins.NativePlugin.NativePluginEditor\n", output.ToString());
        UnityBridge.AuthorizeFb("email");
        Assert.Equal("Plugins.NativePlugin.NativePluginEditor\n", output.ToString());
    }

    [Fact]
    public void SettingsDefaultAndBaseUrlFollowsTheEnvironment()
    {
        Unity.Launch(RuntimePlatform.LinuxEditor);
        // The defaults are no app-update check, the GooglePlay store and the development base URL;
        // switching Environment to Production moves BaseUrl to the production path.
        Assert.False(NativePluginSettings.CheckAppUpdate);
        Assert.Equal(NativePlugin.StoreType.GooglePlay, NativePluginSettings.AndroidStore);
        Assert.Equal("https://sm4.galbeto.com/scripts_dev/", NativePluginSettings.BaseUrl);
        NativePluginSettings.Environment = NativePluginSettings.EnvironmentType.Production;
        Assert.Equal("https://sm4.galbeto.com/scripts/", NativePluginSettings.BaseUrl);
    }
}
