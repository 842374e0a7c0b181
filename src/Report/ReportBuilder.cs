using System.Collections.Generic;
using UnityEngine;

namespace Plugins.Report {
    /// <summary>
    /// What every report holds: an action and named custom values. Setters return the builder, so
    /// calls can be chained.
    /// </summary>
    public abstract class ReportBuilder<T> where T : ReportBuilder<T> {
        private string _action;
        private readonly Dictionary<string, string> _customVariables = new Dictionary<string, string>();

        public T SetAction(string action) {
            _action = action;
            return (T) this;
        }

        public T SetCustomVariable(string name, string value) {
            _customVariables[name] = value;
            return (T) this;
        }

        public string GetAction() {
            return _action;
        }

        /// <summary>
        /// The builder when it can be sent, else null.
        /// </summary>
        public virtual T Validate() {
            return string.IsNullOrEmpty(_action) ? null : (T) this;
        }

        public void AddCommonVariables(string prefix, WWWForm form) {
            form.AddField(prefix + "[version]", Application.version);
            form.AddField(prefix + "[platform]", Application.platform.ToString());
        }

        public void AddCustomVariables(string prefix, WWWForm form) {
            foreach (KeyValuePair<string, string> variable in _customVariables) {
                form.AddField(prefix + "[" + variable.Key + "]", variable.Value);
            }
        }
    }

    public class EventReportBuilder : ReportBuilder<EventReportBuilder> {
    }

    public class TimingReportBuilder : ReportBuilder<TimingReportBuilder> {
        private long _interval;

        public TimingReportBuilder SetInterval(long milliseconds) {
            _interval = milliseconds;
            return this;
        }

        public long GetInterval() {
            return _interval;
        }

        /// <summary>
        /// A negative interval cannot be sent either.
        /// </summary>
        public override TimingReportBuilder Validate() {
            return _interval < 0 ? null : base.Validate();
        }
    }
}
