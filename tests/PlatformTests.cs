/*
 * Checks that the Apple players and WebGL each start their own plug-in when UnityBridge is first
 * used.
 */
using System;
using Plugins.NativePlugin;
using UnityEngine;
using Xunit;

/// <summary>
/// Each player platform starts its own bridge.
/// </summary>
public class PlatformTests
{
    [Theory]
    [InlineData(RuntimePlatform.IPhonePlayer, "NativePluginIOS.Init")]
    [InlineData(RuntimePlatform.OSXPlayer, "NativePluginMacOS.Init")]
    public void AppleBridgesCallTheirNativeInit(RuntimePlatform platform, string bridge)
    {
        Unity.Launch(platform);
        // No native library is present, so each Apple Init throws DllNotFoundException naming
        // __Internal, and the stack trace shows the plug-in Init that made the call.
        var error = Assert.Throws<DllNotFoundException>(UnityBridge.Init);
        Assert.Contains("__Internal", error.Message);
        Assert.Contains(bridge, error.StackTrace);
    }

    [Fact]
    public void WebGlOffVkFailsTheStoreAtOnce()
    {
        var output = Unity.Launch(RuntimePlatform.WebGLPlayer);
        int failures = 0;
        UnityBridge.onStoreInitializeFailed = () => failures++;
        // On WebGL, InitStore fails at once through onStoreInitializeFailed, and the output names
        // the WebGL plug-in.
        UnityBridge.InitStore("{\"ids\":[]}");
        Assert.Equal(1, failures);
        Assert.Contains("Plugins.NativePlugin.NativePluginWebGL\n", output.ToString());
    }
}
