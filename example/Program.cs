// A game on the Unity stand-in: plays the Unity host's part (native answers) and a game script's
// calls. Commands come from standard input, one a line; see README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Plugins.NativePlugin;
using Plugins.Report;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Becomes true once the notifier listener is attached, so ListenToNotifier adds it to the
    /// bridge only once.
    /// </summary>
    private static bool _listening;

    public static void Main()
    {
        // Every UnityBridge delegate field is replaced before the first command runs, so callbacks
        // raised by that first call are already printed.
        SubscribeDelegates();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                // Blank lines run no command, but the notifier check below still runs for them.
                if (line.Trim().Length > 0) Run(line.Trim());
                // This is retried after every command because the UnityBridge GameObject only
                // appears once some call has made it.
                ListenToNotifier();
            }
            catch (IndexOutOfRangeException)
            {
                // Raised when a command reads more words than were given, e.g. "timing load" with
                // no interval reads items[1].
                Console.WriteLine("error: an argument is missing");
            }
            catch (Exception e)
            {
                // Reflection wraps what an invoked method or setter throws in a
                // TargetInvocationException, so the inner message is the useful one.
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
        }
    }

    private static void Run(string line)
    {
        // At most two parts: the command word and the untouched remainder, which the cases below
        // split in their own way.
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : string.Empty;
        string[] items = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "send":
                // The first word names the method, and the rest of the line goes as one string
                // with its spaces kept, or null when there is none.
                string[] message = rest.Split(' ', 2);
                GameObject bridge = GameObject.Find("UnityBridge") ?? throw new InvalidOperationException("no GameObject UnityBridge yet: make a UnityBridge call first");
                bridge.SendMessage(message[0], message.Length > 1 ? message[1] : null);
                return;
            case "set":
                string[] setting = rest.Split(new[] { '.', ' ' }, 3);
                Type type = new[] { typeof(NativePluginSettings), typeof(AnalyticsSettings) }.SingleOrDefault(t => t.Name == setting[0]) ?? throw new ArgumentException("no settings " + setting[0]);
                PropertyInfo property = type.GetProperty(setting[1], BindingFlags.Public | BindingFlags.Static) ?? throw new ArgumentException("no setting " + setting[1]);
                property.SetValue(null, Parse(setting[2], property.PropertyType));
                // The value is read back through the property, so the output shows what the setter
                // actually stored.
                Console.WriteLine($"{setting[0]}.{setting[1]} = {property.GetValue(null)}");
                return;
            case "appversion":
                Console.WriteLine(rest.Length == 0 ? new NativePlugin.AppVersion().toJson() : new NativePlugin.AppVersion(rest).toJson());
                return;
            case "event":
                // Words after the action are name=value pairs for custom variables.
                Analytics.LogEvent(WithValues(new EventReportBuilder().SetAction(items[0]), items.Skip(1)));
                return;
            case "events":
                // "-" stands for a null action, which makes that builder fail Validate, so one
                // bundle can mix valid and invalid reports.
                Analytics.LogEventBundle(items.Select(a => new EventReportBuilder().SetAction(a == "-" ? null : a)).ToList());
                return;
            case "timing":
                // The second word must parse as a long; a FormatException from long.Parse reaches
                // the generic catch.
                Analytics.LogTiming(WithValues(new TimingReportBuilder().SetAction(items[0]).SetInterval(long.Parse(items[1])), items.Skip(2)));
                return;
        }
        // Every other command word is tried first as a public static method of UnityBridge, then
        // as a public static property.
        MethodInfo method = typeof(UnityBridge).GetMethod(words[0], BindingFlags.Public | BindingFlags.Static);
        PropertyInfo value = typeof(UnityBridge).GetProperty(words[0], BindingFlags.Public | BindingFlags.Static);
        if (method != null)
        {
            ParameterInfo[] parameters = method.GetParameters();
            // The split count equals the parameter count, so the last argument keeps its spaces:
            // for two parameters, "a b c" gives "a" and "b c".
            string[] args = parameters.Length == 0 ? new string[0] : rest.Split(' ', parameters.Length, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length != parameters.Length)
            {
                throw new ArgumentException($"{method.Name} takes {string.Join(", ", parameters.Select(p => p.ParameterType.Name + " " + p.Name))}");
            }
            object result = method.Invoke(null, parameters.Select((p, i) => Parse(args[i], p.ParameterType)).ToArray());
            // Void methods print nothing here; their effects show only through the subscribed
            // delegates.
            if (method.ReturnType != typeof(void)) Console.WriteLine(JsonUtility.ToJson(result));
        }
        else if (value != null)
        {
            Console.WriteLine(JsonUtility.ToJson(value.GetValue(null)));
        }
        else
        {
            Console.WriteLine("unknown command: " + words[0]);
        }
    }

    private static object Parse(string text, Type type)
    {
        // Enum names are matched case-insensitively, and everything else is converted with the
        // invariant culture, so "1.5" always needs a dot.
        return type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    private static T WithValues<T>(T builder, IEnumerable<string> values) where T : ReportBuilder<T>
    {
        // "level=3" sets level to 3, and a bare "flag" sets flag to an empty string.
        foreach (string[] pair in values.Select(v => v.Split('=', 2)))
        {
            builder.SetCustomVariable(pair[0], pair.Length > 1 ? pair[1] : string.Empty);
        }
        return builder;
    }

    /// <summary>
    /// Each UnityBridge delegate prints its name and its arguments as JSON.
    /// </summary>
    private static void SubscribeDelegates()
    {
        MethodInfo print = typeof(Program).GetMethod(nameof(Print), BindingFlags.NonPublic | BindingFlags.Static);
        foreach (FieldInfo field in typeof(UnityBridge).GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
        {
            // The lambda takes the delegate's own parameters and boxes each one into an object
            // array, so any delegate signature can feed Print.
            ParameterExpression[] parameters = field.FieldType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression call = Expression.Call(print, Expression.Constant(field.Name), Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))));
            // The compiled delegate overwrites the field's current value rather than adding to it.
            field.SetValue(null, Expression.Lambda(field.FieldType, call, parameters).Compile());
        }
    }

    /// <summary>
    /// The bridge's event is subscribed as soon as its GameObject is there.
    /// </summary>
    private static void ListenToNotifier()
    {
        GameObject bridge = GameObject.Find("UnityBridge");
        if (!_listening && bridge != null)
        {
            // Only the GameObject found first gets the listener; later bridges of the same name
            // are not subscribed.
            bridge.GetComponent<UnityBridge>().notifierDidFinishWithResult.AddListener(r => Print("notifierDidFinishWithResult", new object[] { r }));
            _listening = true;
        }
    }

    private static void Print(string name, object[] args)
    {
        // Each argument is serialized separately, so two arguments 1 and "a" print as name(1,
        // "a").
        Console.WriteLine($"{name}({string.Join(", ", args.Select(JsonUtility.ToJson))})");
    }
}
