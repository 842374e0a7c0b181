/*
 * Turns report builders into form-encoded POST requests and sends them from a coroutine on a
 * hidden MonoBehaviour that is created on first use. Events are keyed Log[0][i][EventForm][...]
 * and timings Report[0][TimingForm][...]. Builders that fail validation are dropped before any
 * field is added. Every request passes through SendReportCoroutine, which checks whether analytics
 * is enabled and turns the HTTP outcome into a Result handed to a callback that logs in debug
 * mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Plugins.Report {
    public class Analytics : MonoBehaviour {
        private static Analytics _instance;
        private static int _reportCount = 0;
        private static bool deleted = false;

        private static Analytics Instance {
            get {
                // Creates the host GameObject only while deleted is false; otherwise Instance
                // returns the current _instance.
                if (_instance == null && !deleted) {
                    GameObject go = new GameObject ("Analytics");
                    _instance = go.AddComponent<Analytics> (); 
                }            
                return _instance;
            }
        }

        public static void LogEvent(EventReportBuilder builder) {
            // A null from Validate means the builder is rejected, so nothing is sent.
            if (builder.Validate () == null) return;

            WWWForm form = new WWWForm ();
            {
                // Single-event requests always use index 0 within batch 0.
                string log = "Log[0][0][EventForm]";
                form.AddField (log + "[action]", builder.GetAction ());
                form.AddField (log + "[timestamp]", GetTimestamp ());
                builder.AddCommonVariables (log, form);
                builder.AddCustomVariables (log, form);
            }

            Instance.SendReport ("event", form, (Result result) => {
                if (AnalyticsSettings.IsDebug)
                    Debug.Log(string.Format("Response({0})", result.message));
            });
        }

        public static void LogEventBundle(List<EventReportBuilder> builders) {
            if (builders.Count == 0)
                return;
            
            WWWForm form = new WWWForm ();
            // One timestamp is shared by the whole bundle, so all events in it carry the same
            // time.
            string timestamp = GetTimestamp ();
            for( int i = 0; i < builders.Count; ++i ) {
                if (builders[i].Validate () == null)
                    continue;
                // The index comes from the list position, so a skipped builder leaves a gap: if
                // item 1 is invalid, the form has entries 0 and 2.
                string log = string.Format ("Log[0][{0}][EventForm]", i);
                form.AddField (log + "[action]", builders[i].GetAction ());
                form.AddField (log + "[timestamp]", timestamp);
                builders[i].AddCommonVariables (log, form);
                builders[i].AddCustomVariables (log, form);
            }

            Instance.SendReport ("event", form, (Result result) => {
                if (AnalyticsSettings.IsDebug)
                    Debug.Log(string.Format("Response({0})", result.message));
            });
        }

        public static void LogTiming(TimingReportBuilder builder) {
            if (builder.Validate () == null)
                return;

            WWWForm form = new WWWForm ();
            {
                string report = "Report[0][TimingForm]";
                form.AddField (report + "[action]", builder.GetAction ());
                // The interval is sent as the text form of whatever GetInterval returns.
                form.AddField (report + "[interval]", builder.GetInterval ().ToString ());
                builder.AddCommonVariables (report, form);
                builder.AddCustomVariables (report, form);
            }

            Instance.SendReport ("timing", form, (Result result) => {
                if (AnalyticsSettings.IsDebug)
                    Debug.Log(string.Format("Response({0})", result.message));
            });
        }

        public delegate void ResultCallback(Result result);

        public class Result {
            public bool status;
            public string message;

            public Result(string jsonString) {
                // Fills status and message from a JSON body with matching keys, for example
                // {"status":true,"message":"ok"}.
                JsonUtility.FromJsonOverwrite (jsonString, this);
            }

            public Result(bool status, string message) {
                this.status = status;
                this.message = message;
            }
        }

        private void SendReport(string method, WWWForm form, ResultCallback onComplete) {
            StartCoroutine (SendReportCoroutine (method, form, onComplete));
        }

        private IEnumerator SendReportCoroutine(string method, WWWForm form, ResultCallback onComplete) {         
            // When disabled, the callback still runs, with a failed Result, and no request is
            // made.
            if (!AnalyticsSettings.IsEnable) {
                onComplete(new Result (false, "Analytics disabled - Event report cannot be sent."));
                yield break;
            }
                        
            // The method name is appended to the base URL, giving .../event or .../timing.
            UnityWebRequest www = UnityWebRequest.Post (AnalyticsSettings.BaseUrl+method, form);

            if (AnalyticsSettings.IsDebug)
                Debug.Log(string.Format("Request: {0}?{1}", www.url, Encoding.UTF8.GetString(form.data)));
            
            yield return www.Send ();

            // isError covers transport failures; an HTTP error status is handled separately by the
            // responseCode check.
            if (www.isError) {
                onComplete (new Result (false, "error:" + www.error));
            } else if (www.responseCode == 200) {
                // Only a 200 response has its body parsed as a Result; any other code becomes a
                // failed Result carrying that code.
                onComplete (new Result (www.downloadHandler.text));
            } else {
                onComplete (new Result (false, "error: " + www.responseCode));
            }
        }

        private static string GetTimestamp() {
            // Milliseconds since 1970-01-01 UTC as a decimal string; one second after the epoch
            // gives "1000".
            return ((long)(System.DateTime.UtcNow.Subtract (new System.DateTime (1970, 1, 1))).TotalMilliseconds).ToString ();
        }
    }
}
