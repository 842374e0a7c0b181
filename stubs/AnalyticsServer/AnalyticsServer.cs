// Replacement for the plug-in maker's analytics server, which cannot be had here. It takes the
// forms that Analytics posts to PREFIX + "event" and PREFIX + "timing", checks each record and
// appends it as one JSON line to a file.
// Start: dotnet run --project stubs/AnalyticsServer -- http://127.0.0.1:PORT/ [file]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

public class AnalyticsServer
{
    /// <summary>
    /// The fields that every record of a report must have, by the report's path.
    /// </summary>
    private static readonly Dictionary<string, string[]> required = new Dictionary<string, string[]> {
        { "event", new[] { "action", "timestamp" } },
        { "timing", new[] { "action", "interval" } }
    };

    private readonly HttpListener _listener = new HttpListener();
    private readonly string _basePath;
    private readonly string _file;

    public AnalyticsServer(string prefix, string file)
    {
        _basePath = new Uri(prefix).AbsolutePath;
        _file = file;
        _listener.Prefixes.Add(prefix);
        _listener.Start();
    }

    public static void Main(string[] args)
    {
        AnalyticsServer server = new AnalyticsServer(args[0], args.Length > 1 ? args[1] : "analytics.jsonl");
        Console.WriteLine($"Analytics server on {args[0]}, saving to {Path.GetFullPath(server._file)}");
        server.Serve();
    }

    /// <summary>
    /// Answers one request after another until Stop.
    /// </summary>
    public void Serve()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            Answer(context);
        }
    }

    public void Stop()
    {
        _listener.Close();
    }

    private void Answer(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string report = request.Url.AbsolutePath.Substring(_basePath.Length);
        string body = null;
        if (request.HttpMethod == "POST" && required.ContainsKey(report))
        {
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = Save(required[report], reader.ReadToEnd());
            }
        }
        context.Response.StatusCode = body == null ? 404 : 200;
        Console.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath}: {context.Response.StatusCode} {body}");
        byte[] bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    /// <summary>
    /// Groups the form's fields by record, the part of the name before its last [field], and
    /// saves every record, or none when one lacks a required field.
    /// </summary>
    private string Save(string[] fields, string form)
    {
        Dictionary<string, Dictionary<string, string>> records = new Dictionary<string, Dictionary<string, string>>();
        foreach (string pair in form.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = pair.Split('=', 2);
            Match name = Regex.Match(WebUtility.UrlDecode(parts[0]), @"^(.+)\[([^\[\]]+)\]$");
            if (name.Success)
            {
                string record = name.Groups[1].Value;
                if (!records.ContainsKey(record))
                {
                    records[record] = new Dictionary<string, string>();
                }
                records[record][name.Groups[2].Value] = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : string.Empty;
            }
        }
        if (records.Count == 0)
        {
            return Result(false, "no record in the form");
        }
        foreach (KeyValuePair<string, Dictionary<string, string>> record in records)
        {
            string missing = fields.FirstOrDefault(f => !record.Value.ContainsKey(f));
            if (missing != null)
            {
                return Result(false, $"{record.Key} has no {missing}");
            }
        }
        File.AppendAllLines(_file, records.Select(r => JsonSerializer.Serialize(new { record = r.Key, fields = r.Value })));
        return Result(true, $"saved {records.Count}");
    }

    private static string Result(bool status, string message)
    {
        return JsonSerializer.Serialize(new { status, message });
    }
}
