// Stand-in for the workflow designer's SDK (namespace litsdk), which can't be had here. Written
// from the plug-in's calls alone: the step attribute and bases, the variable store a run hands to
// each step, and the delegates that the host program assigns.
// Variables are put into text as {name}: a string or int variable's value replaces it; a name that
// is no such variable is left as written.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace litsdk
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityInfoAttribute : Attribute
    {
        public int Index { get; set; }
        public string Name { get; set; }
        public string Author { get; set; }
        public bool IsFront { get; set; }
        public bool IsWinForm { get; set; }
        public string RefFile { get; set; }
    }

    public enum ActivityGroup
    {
        IE浏览器
    }

    /// <summary>
    /// What every step has: the group the designer lists it under and its configuration.
    /// </summary>
    public abstract class Activity
    {
        public abstract ActivityGroup Group { get; }

        /// <summary>
        /// Shows the step's properties for editing.
        /// </summary>
        public virtual void ShowConfig()
        {
            using (Form form = new Form { Text = GetType().Name })
            {
                form.Controls.Add(new PropertyGrid { SelectedObject = this, Dock = DockStyle.Fill });
                form.ShowDialog();
            }
        }
    }

    /// <summary>
    /// A step of a process.
    /// </summary>
    public abstract class ProcessActivity : Activity
    {
        public abstract void Execute(ActivityContext context);
    }

    /// <summary>
    /// A step that answers a condition.
    /// </summary>
    public abstract class ConditionActivity : Activity
    {
        public abstract bool Execute(ActivityContext context);
    }

    /// <summary>
    /// The variables of one run, and its cancellation.
    /// </summary>
    public class ActivityContext
    {
        private readonly Dictionary<string, string> strs = new Dictionary<string, string>();
        private readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        private readonly Dictionary<string, List<string>> lists = new Dictionary<string, List<string>>();
        private readonly CancellationToken cancellation;

        public ActivityContext(CancellationToken cancellation = default(CancellationToken))
        {
            this.cancellation = cancellation;
        }

        public string ReplaceVar(string text)
        {
            return Regex.Replace(text ?? "", @"\{(\w+)\}", m =>
            {
                string name = m.Groups[1].Value;
                if (strs.ContainsKey(name)) return strs[name];
                if (ints.ContainsKey(name)) return ints[name].ToString();
                return m.Value;
            });
        }

        public void SetVarStr(string name, string value) { strs[name] = value; }
        public string GetStr(string name) { return strs[name]; }
        public bool ContainsStr(string name) { return strs.ContainsKey(name); }

        public void SetVarInt(string name, int value) { ints[name] = value; }
        public bool ContainsInt(string name) { return ints.ContainsKey(name); }

        public void SetVarList(string name, List<string> value) { lists[name] = value; }
        public bool ContainsList(string name) { return lists.ContainsKey(name); }

        /// <summary>
        /// Appends the values to the list variable.
        /// </summary>
        public void AddVarListList(string name, List<string> values) { lists[name].AddRange(values); }

        public void ThrowIfCancellationRequested() { cancellation.ThrowIfCancellationRequested(); }
    }

    /// <summary>
    /// What the host program does for the steps; it assigns each delegate.
    /// </summary>
    public static class API
    {
        public static Func<Form> GetMainForm;
        public static Action<UserControl> AddTabPage;
        public static Func<List<UserControl>> GetTabPages;
        public static Action<UserControl> CloseTabPage;
        public static Action<string> WriteLog;
        public static Action<string> SetXPath;
        public static Func<ActivityContext> GetDesignActivityContext;
    }
}
