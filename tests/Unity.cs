using System;
using System.IO;
using System.Reflection;
using Plugins.NativePlugin;
using Plugins.Report;
using UnityEngine;
using Xunit;

// The tests share UnityBridge's static state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The Unity host's part: launches the game on a platform and delivers native answers.
/// </summary>
internal static class Unity
{
    /// <summary>
    /// A new launch: no bridge, no delegates, settings as loaded. Returns what the plug-in writes.
    /// </summary>
    public static StringWriter Launch(RuntimePlatform platform)
    {
        Application.platform = platform;
        Application.isEditor = platform == RuntimePlatform.LinuxEditor;
        foreach (Type type in new[] { typeof(UnityBridge), typeof(NativePluginSettings), typeof(AnalyticsSettings) })
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!field.IsLiteral && !field.IsInitOnly)
                {
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
            }
        }
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        return output;
    }

    public static void Send(string method, string payload = null)
    {
        GameObject.Find("UnityBridge").SendMessage(method, payload);
    }
}
