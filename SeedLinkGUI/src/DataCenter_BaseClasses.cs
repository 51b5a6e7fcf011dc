/*
 * Wraps a Telerik RadPropertyGrid so callers can build a property store item by item, each item
 * paired with a getter for its starting value and a setter that writes edits back, and then show
 * either that store or a plain object in the grid. Grid edits pass first through
 * OnPropertyValidating, which can cancel them, and then through OnPropertyValueChanged, which
 * calls the setter registered under the item's name. Static helpers check strings as numbers in a
 * range, a list or a lower/higher pair. AppLog, a static logger, writes timestamped lines to a
 * file per local day under one lock, and posts the same lines to a text box once one is attached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Telerik.WinControls.UI;
using SeedLinkGUI;

public class DxPropertyGridHelper
{
    private readonly RadPropertyGrid _propertyGrid;
    private RadPropertyStore _store;
    private Form1 _mainForm;
    private NexusConfig _configForm;
    /// <summary>
    /// Maps each item name to a setter that writes a new value into the bound object; adding a
    /// second item with the same name replaces the earlier setter, while both items stay in the
    /// store.
    /// </summary>
    private Dictionary<string, Action<object>> _itemSetters = new Dictionary<string, Action<object>>();

    private readonly List<(PropertyStoreItem item, Action<object> setter)> _itemsWithSetters
        = new List<(PropertyStoreItem, Action<object>)>();

    /// <summary>
    /// Subscribes the validation and change handlers; removing them first keeps each handler
    /// attached at most once per helper.
    /// </summary>
    public DxPropertyGridHelper(RadPropertyGrid propertyGrid)
    {
        this._propertyGrid = propertyGrid;
        this._store = new RadPropertyStore();
        this._propertyGrid.PropertyValidating -= new PropertyValidatingEventHandler(this.OnPropertyValidating);
        this._propertyGrid.PropertyValueChanged -= new PropertyGridItemValueChangedEventHandler(this.OnPropertyValueChanged);
        this._propertyGrid.PropertyValidating += new PropertyValidatingEventHandler(this.OnPropertyValidating);
        this._propertyGrid.PropertyValueChanged += new PropertyGridItemValueChangedEventHandler(this.OnPropertyValueChanged);
    }

    /// <summary>
    /// Starts an empty store and drops all setters; the grid keeps showing the previous store until
    /// ApplyStoreToGrid is called again.
    /// </summary>
    public void ResetStore()
    {
        _store = new RadPropertyStore();
        _itemSetters.Clear();
    }

    public void SetCurrent(Form1 mnForm, NexusConfig cfgForm)
    {
        _mainForm = mnForm;
        _configForm = cfgForm;
    }

    /// <summary>
    /// Changes only items already in the current store, then refreshes so the grid redraws them
    /// with the new editability.
    /// </summary>
    public void SetAllPropertiesReadOnly(bool readOnly)
    {
        foreach (PropertyStoreItem item in this._store)
            item.ReadOnly = readOnly;
        this._propertyGrid.Refresh();
    }

    /// <summary>
    /// The starting value is read once through get, so later changes to the source object do not
    /// show until the store is rebuilt. The value handed to the setter is cast to T, so the grid
    /// must return a value of exactly that type.
    /// </summary>
    public PropertyStoreItem AddToStore<T>(string name, string displayName, string category, string description, bool readOnly, Func<T> get, Action<T> set, object _prop = null)
    {
        var value = get();
        var item = new PropertyStoreItem(typeof(T), name, value, description, category, readOnly)
        {
            Label = displayName
        };

        // Copies every attribute on the public property of _prop with the same name, such as
        // editors or converters, onto the item; if no such property exists, nothing is added.
        if (_prop != null)
        {
            var pi = _prop.GetType().GetProperty(name);
            var attrs = pi != null ? pi.GetCustomAttributes(true).OfType<Attribute>().ToArray() : new Attribute[] { };
            item.Attributes.AddRange(attrs);
        }

        _store.Add(item);

        // Keep the quick lookup for immediate UI-driven updates
        _itemSetters[name] = obj =>
        {
            set((T)obj);
        };

        return item;
    }


    /// <summary>
    /// Shows the hand-built store grouped by category, whereas ApplyObjectToGrid shows an object
    /// directly, unsorted, with every node expanded.
    /// </summary>
    public void ApplyStoreToGrid()
    {
        this._propertyGrid.SelectedObject = _store;
        this._propertyGrid.PropertySort = PropertySort.Categorized;
    }
    public void ApplyObjectToGrid(object _object)
    {
        this._propertyGrid.SelectedObject = _object;
        this._propertyGrid.PropertySort = PropertySort.NoSort;
        this._propertyGrid.ExpandAllGridItems();
    }

    public void CommitPendingEdits()
    {
        // Stop in-place editing so RadPropertyGrid pushes its last value
        if (_propertyGrid.IsEditing)
            _propertyGrid.EndEdit();

        // After the editor closes, the hosting form validates its child controls; if the grid is
        // not on a form, only the editor step runs.
        var f = _propertyGrid.FindForm();
        f?.ValidateChildren();
    }

    // Explicitly push current store values into the real objects
    public void PushAllStoreValuesIntoObject()
    {
        foreach (var (item, setter) in _itemsWithSetters)
        {
            setter(item.Value);
        }
    }

    /// <summary>
    /// The order matters: pending edits are committed before values are pushed, so a value still in
    /// an open editor is not lost.
    /// </summary>
    public void CommitAndFlush()
    {
        CommitPendingEdits();
        PushAllStoreValuesIntoObject();
    }

    /// <summary>
    /// Rejects an edit by setting the item's ErrorMessage and cancelling the event, so the old
    /// value stays. Only three names are checked, each as an inclusive integer range:
    /// WindowTimeSize 1–600, ChannelsInView 1–20 and SplitIntervalSeconds 1–60; every other item
    /// passes. For example, typing 0 for ChannelsInView is cancelled with the range message, and
    /// typing 2.5 is cancelled with the not-an-integer message.
    /// </summary>
    private void OnPropertyValidating(object sender, PropertyValidatingEventArgs e)
    {
        PropertyGridItem changed = e.Item as PropertyGridItem;
        if ((this._propertyGrid == null) || (changed == null))
            return;

        if (changed.Name == "WindowTimeSize")
        {
            var (valid, error) = IsValidIntegerInRange(changed.Name, e.NewValue.ToString(), 1, 600);
            if (!valid)
            {
                changed.ErrorMessage = error;
                e.Cancel = true;
                return;
            }
        }

        if (changed.Name == "ChannelsInView")
        {
            var (valid, error) = IsValidIntegerInRange(changed.Name, e.NewValue.ToString(), 1, 20);
            if (!valid)
            {
                changed.ErrorMessage = error;
                e.Cancel = true;
                return;
            }
        }

        if (changed.Name == "SplitIntervalSeconds")
        {
            var (valid, error) = IsValidIntegerInRange(changed.Name, e.NewValue.ToString(), 1, 60);
            if (!valid)
            {
                changed.ErrorMessage = error;
                e.Cancel = true;
                return;
            }
        }
    }

    /// <summary>
    /// Runs after an edit is accepted and writes it straight into the bound object through the
    /// setter registered under the item's name; an item with no setter is ignored.
    /// </summary>
    private void OnPropertyValueChanged(object sender, PropertyGridItemValueChangedEventArgs e)
    {
        PropertyGridItem item = (PropertyGridItem)e.Item;

        if (_itemSetters.TryGetValue(item.Name, out var setter))
            setter(item.Value);
    }

    /// <summary>
    /// Parses with NumberStyles.Any and the invariant culture, so "1,000.5" reads as 1000.5 in any
    /// locale. Both bounds are inclusive. The message is built by concatenation, so the braces
    /// appear literally, for example "The value of X must be between {0} and {10}."
    /// </summary>
    public static (bool, string) IsValidDoubleInRange(string prop, string value, double minValue, double maxValue)
    {
        string errorString = "";
        if (double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
        {
            if (result >= minValue && result <= maxValue)
                return (true, errorString);

            errorString = "The value of " + prop + " must be between {" + minValue.ToString() + "} and {" + maxValue.ToString() + "}.";
            return (false, errorString);
        }

        errorString = "The input is not a valid double value.";
        return (false, errorString);
    }

    /// <summary>
    /// NumberStyles.Integer allows surrounding spaces and a leading sign but no decimal point or
    /// thousands separator, so "5.0", "1,000" and any number outside the int range all return the
    /// not-an-integer message.
    /// </summary>
    public static (bool, string) IsValidIntegerInRange(string prop, string value, int minValue, int maxValue)
    {
        string errorString = "";
        if (int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int result))
        {
            if (result >= minValue && result <= maxValue)
                return (true, errorString);

            errorString = "The value of " + prop + " must be between {" + minValue.ToString() + "} and {" + maxValue.ToString() + "}.";
            return (false, errorString);
        }

        errorString = "The input is not a valid integer value.";
        return (false, errorString);
    }

    /// <summary>
    /// Passes only when the parsed number equals one entry of validValues. For example, with {1, 2,
    /// 4} the input "3" returns "...must be one of the following: 1, 2, 4."
    /// </summary>
    public static (bool, string) IsValidIntegerInList(string prop, string value, int[] validValues)
    {
        string errorString = "";
        if (int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int result))
        {
            if (validValues.Contains(result))
                return (true, errorString);

            errorString = "The value of " + prop + " must be one of the following: " + string.Join(", ", validValues) + ".";
            return (false, errorString);
        }

        errorString = "The input is not a valid integer value.";
        return (false, errorString);
    }

    /// <summary>
    /// Text that fails to parse is compared as 0, so Lo "abc" with Hi "5" passes because 0 &lt; 5.
    /// Equal values fail because the test is strictly less-than.
    /// </summary>
    public static (bool, string) IsCompareValid(string LoName, string LoValue, string HiName, string HiValue)
    {
        string errorString = "";
        double.TryParse(LoValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double lo);
        double.TryParse(HiValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double hi);

        if (lo < hi)
            return (true, errorString);

        errorString = "The value of " + HiName + " must be greater than " + LoName + ".";
        return (false, errorString);
    }

    // Checks if the newly typed value for 'item' creates a lowerName >= higherName violation
    private bool CheckPair(RadPropertyGrid grid, PropertyGridItem item, object newValObj,
                                     string lowerName, string higherName, out string errorMsg)
    {
        errorMsg = "";

        // Determine the "other" name
        string otherName = (item.Name == lowerName) ? higherName : lowerName;

        // Try parse the newly typed value
        if (!double.TryParse(newValObj?.ToString(), out double newVal))
        {
            // This parse uses the current culture, unlike the invariant-culture helpers above, so
            // whether a comma or a point is the decimal mark depends on the user's locale.
            errorMsg = $"The new value '{newValObj}' is not a valid double.";
            return false;
        }

        // Find the other item
        PropertyGridItem otherItem = FindItemByName(grid.Items, otherName);
        // If the partner item is not in the grid, or its value is not a number, the new value is
        // accepted without a comparison.
        if (otherItem == null)
            return true;

        // Parse the other's value
        if (!double.TryParse(otherItem.Value?.ToString(), out double otherVal))
            return true;

        // Check the relationship
        bool violation = false;
        // The lower item must stay strictly below its partner and the higher one strictly above.
        // For example, with lowerName at 5, typing 5 into higherName is a violation, and so is
        // typing 7 into lowerName while higherName is 6.
        if (item.Name == lowerName)
        {
            if (newVal >= otherVal)
                violation = true;
        }
        else
        {
            if (newVal <= otherVal)
                violation = true;
        }

        if (violation)
        {
            errorMsg = higherName + " must be greater than " + lowerName + ".";
            return false;
        }

        return true;
    }

    /// <summary>
    /// A simple recursive search for a PropertyGridItem whose Name = nameToFind.
    /// </summary>
    private PropertyGridItem FindItemByName(PropertyGridItemCollection items, string nameToFind)
    {
        // Searches depth-first, testing each item before its children, so the first match in grid
        // order wins.
        foreach (PropertyGridItem item in items)
        {
            if (item.Name == nameToFind)
                return item;

            // If 'item' is a category, it may contain child items
            PropertyGridItem found = FindItemByName(item.GridItems, nameToFind);
            if (found != null)
                return found;
        }
        return null;
    }

}


namespace SeedLinkGUI
{
    /// <summary>
    /// Lightweight app logger:
    /// - File logging ON/OFF (toggleable)
    /// - Daily file rotation (one log per day)
    /// - Retention (auto-delete old logs)
    /// - Optional RadTextBox UI mirror (marshaled to UI thread)
    /// </summary>
    public static class AppLog
    {
        // --------------------
        // Configuration/state
        // --------------------
        private static readonly object _sync = new object();

        /// <summary>
        /// Writer for the current day's file; it is null while file logging is off or after the
        /// file could not be opened.
        /// </summary>
        private static StreamWriter _writer;

        /// <summary>
        /// Context captured in AttachToRadTextBox and used to post UI appends; when it is null,
        /// appends run on the logging thread.
        /// </summary>
        private static SynchronizationContext _uiCtx;

        private static Action<string> _uiAppendLine;

        private static bool _fileEnabled = true;

        private static string _logDir = "";

        private static string _baseName = "nexus_app";

        private static string _ext = ".log";


        /// <summary>
        /// Number of days of logs to keep; 0 or less turns deletion off.
        /// </summary>
        private static int _retentionDays = 0;

        // For daily rotation
        private static DateTime _currentDateLocal = DateTime.Today;

        // For UI mirroring
        private static int _uiMaxLines = 500;

        // --------------------
        // Lifecycle
        // --------------------

        public static void Configure(string logFilePath, bool fileEnabled)
        {
            // The path parts are updated under the lock, so a concurrent WriteLine cannot see a
            // half-changed name. For example, "logs/app.txt" gives directory "logs", base "app"
            // and extension ".txt", while a bare "app" uses the program's base directory and
            // ".log".
            lock (_sync)
            {
                // Default base path handling
                if (string.IsNullOrEmpty(logFilePath))
                    logFilePath = "nexus_app.log";

                // Split into base (dir + name) and extension
                string dir = Path.GetDirectoryName(logFilePath);
                _logDir = string.IsNullOrEmpty(dir) ? AppDomain.CurrentDomain.BaseDirectory : dir;

                string name = Path.GetFileNameWithoutExtension(logFilePath);
                _baseName = string.IsNullOrEmpty(name) ? "nexus_app" : name;

                string ext = Path.GetExtension(logFilePath);
                _ext = string.IsNullOrEmpty(ext) ? ".log" : ext;

                if (!Directory.Exists(_logDir))
                    Directory.CreateDirectory(_logDir);

                _fileEnabled = fileEnabled;

                // (Re)open a writer only if enabled
                CloseWriter_NoLock();
                if (_fileEnabled)
                {
                    _currentDateLocal = DateTime.Today;
                    OpenWriterForDate_NoLock(_currentDateLocal);

                    // Cleanup based on retention
                    CleanupOldLogs_NoLock();
                }
            }

            // Optional session header (will go to UI mirror even if file logging is off)
            Info("==== AppLog configured: Dir={0}, Base={1}, Ext={2}, FileLogging={3}, Today={4:yyyy-MM-dd} ====",
                 _logDir, _baseName, _ext, fileEnabled, DateTime.Today);
        }

        /// <summary>
        /// Returns without logging anything when the flag already has the requested value; turning
        /// file logging on reopens the current day's file and runs cleanup.
        /// </summary>
        public static void SetFileLoggingEnabled(bool enabled)
        {
            bool changed;
            lock (_sync)
            {
                changed = (_fileEnabled != enabled);
                if (!changed) return;

                _fileEnabled = enabled;

                if (!_fileEnabled)
                {
                    CloseWriter_NoLock();
                }
                else
                {
                    _currentDateLocal = DateTime.Today;
                    OpenWriterForDate_NoLock(_currentDateLocal);
                    CleanupOldLogs_NoLock();
                }
            }
            Info("File logging toggled -> {0}", enabled ? "ENABLED" : "DISABLED");
        }

        /// <summary>
        /// A negative value is clamped to 0, which keeps all logs; cleanup runs at once with the
        /// new setting.
        /// </summary>
        public static void SetRetentionDays(int days)
        {
            lock (_sync)
            {
                _retentionDays = (days < 0) ? 0 : days;
                CleanupOldLogs_NoLock();
            }
            Info("Log retention set to {0} day(s).", _retentionDays);
        }

        // --------------------
        // UI mirroring (RadTextBox)
        // --------------------

        public static void AttachToRadTextBox(RadTextBox textBox, int maxLines)
        {
            if (textBox == null) return;

            var ctx = SynchronizationContext.Current; // UI context captured by caller
            _uiCtx = ctx;
            // A requested maximum below 10 is raised to 10.
            _uiMaxLines = Math.Max(10, maxLines);

            // The appender keeps a reference to textBox and does nothing once it is disposed;
            // exceptions from the control are swallowed, so a UI failure does not reach the code
            // that logged the line.
            _uiAppendLine = (string line) =>
            {
                if (textBox.IsDisposed) return;

                try
                {
                    // append with newline
                    textBox.AppendText(line + Environment.NewLine);

                    TrimToMaxLines(textBox);

                    // keep caret at end and scroll
                    textBox.SelectionStart = textBox.TextLength;
                    textBox.ScrollToCaret();
                }
                catch { /* ignore UI exceptions */ }
            };

            Info("UI logger attached to Application Window. MaxLines={0}", _uiMaxLines);
        }

        // --------------------
        // Logging API
        // --------------------

        public static void Info(string fmt, params object[] args) => WriteLine("[INFO] ", string.Format(fmt, args));
        public static void Warn(string fmt, params object[] args) => WriteLine("[WARN] ", string.Format(fmt, args));
        public static void Error(string fmt, params object[] args) => WriteLine("[ERROR]", string.Format(fmt, args));
        /// <summary>
        /// Raw skips string.Format, so braces in msg are written as they are, and a null msg writes
        /// an empty message.
        /// </summary>
        public static void Raw(string msg) => WriteLine("      ", msg ?? "");

        // --------------------
        // Internals
        // --------------------

        private static void WriteLine(string level, string message)
        {
            // The timestamp is taken before the lock, so when threads contend, lines can reach the
            // file slightly out of timestamp order.
            string line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {level} {message ?? ""}";

            // File (if enabled)
            lock (_sync)
            {
                if (_fileEnabled)
                {
                    EnsureWriterForToday_NoLock();   // handles day rollover at midnight once
                    if (_writer != null)
                    {
                        try { _writer.WriteLine(line); }
                        catch { /* ignore file write issues */ }
                    }
                }
            }

            // UI mirror (marshal to UI thread if needed)
            var appender = _uiAppendLine;
            // With a captured context, the append is posted and WriteLine returns at once; without
            // one, it runs synchronously on the caller's thread.
            if (appender != null)
            {
                var ctx = _uiCtx;
                if (ctx != null)
                    ctx.Post(_ => appender(line), null);
                else
                    appender(line);
            }
        }


        /// <summary>
        /// Reopens when the local date has moved past the open file's date, or when no writer is
        /// open, so a file that failed to open is retried on every write. The first line after
        /// midnight closes the previous day's file, opens the new one and trims old logs.
        /// </summary>
        private static void EnsureWriterForToday_NoLock()
        {
            DateTime today = DateTime.Today;
            if (_writer == null || today != _currentDateLocal)
            {
                CloseWriter_NoLock();
                _currentDateLocal = today;
                OpenWriterForDate_NoLock(_currentDateLocal);
                CleanupOldLogs_NoLock(); // trim old once per day roll
            }
        }

        /// <summary>
        /// The file name is the base name, an underscore, the yyyyMMdd date and the extension.
        /// Append mode creates the file or continues it after a restart, FileShare.ReadWrite lets
        /// other programs read the file while it is open, and AutoFlush flushes after every write.
        /// </summary>
        private static void OpenWriterForDate_NoLock(DateTime dateLocal)
        {
            try
            {
                string fileName = _baseName + "_" + dateLocal.ToString("yyyyMMdd") + _ext;
                string path = Path.Combine(_logDir, fileName);
                var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                _writer = new StreamWriter(stream) { AutoFlush = true };
            }
            catch
            {
                _writer = null; // could not open; keep running without file logging
            }
        }

        /// <summary>
        /// _writer ends up null whether or not Flush or Dispose throws, so the next open starts
        /// fresh.
        /// </summary>
        private static void CloseWriter_NoLock()
        {
            try
            {
                if (_writer != null)
                {
                    _writer.Flush();
                    _writer.Dispose();
                    _writer = null;
                }
            }
            catch
            {
                _writer = null;
            }
        }

        // Deletes files older than (today - retentionDays)
        private static void CleanupOldLogs_NoLock()
        {
            if (_retentionDays <= 0) return;
            try
            {
                if (!Directory.Exists(_logDir)) return;

                // Match base + _yyyyMMdd + ext
                string pattern = _baseName + "_????????" + _ext;
                string[] baseDiskFiles = Directory.GetFiles(_logDir, pattern);

                DateTime cutoffLocal = DateTime.Today.AddDays(-_retentionDays);

                foreach (string path in baseDiskFiles)
                {
                    string fileNameOnly = Path.GetFileName(path);
                    if (string.IsNullOrEmpty(fileNameOnly)) continue;

                    string prefix = _baseName + "_";
                    if (!fileNameOnly.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) continue;

                    // Files whose eight characters after the prefix are not a valid yyyyMMdd date
                    // are skipped.
                    string dateToken = fileNameOnly.Substring(prefix.Length, 8);
                    if (DateTime.TryParseExact(dateToken, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture,
                                               System.Globalization.DateTimeStyles.None, out DateTime logDate))
                    {
                        // The comparison is strict: with a retention of 7 days, a file dated
                        // exactly 7 days ago is kept and one dated 8 days ago is deleted. A file
                        // that cannot be deleted is left for the next pass.
                        if (logDate < cutoffLocal)
                        {
                            try { File.Delete(path); } catch { /* ignore */ }
                        }
                    }
                }
            }
            catch
            {
                // ignore cleanup exceptions
            }
        }

        private static void TrimToMaxLines(RadTextBox tb)
        {
            // Grab current text
            string text = tb.Text;
            if (string.IsNullOrEmpty(text))
                return;

            // We want to keep only the last _uiMaxLines lines
            int linesWanted = _uiMaxLines;
            int count = 0;
            // The loop stops with start one before the linesWanted-th newline counted from the
            // end, so start + 2 lands just past that newline. For example, with 2 lines wanted and
            // the text "a\nb\nc\n", the newlines at 5 and 3 are counted, start ends at 2 and the
            // text becomes "c\n", because the trailing newline counts as one. If there are too few
            // newlines, or the cut newline is at index 0 or 1, nothing is trimmed.
            int start = text.Length - 1;

            // Walk backwards counting newlines until we've found the cut point
            for (; start >= 0 && count < linesWanted; start--)
            {
                if (text[start] == '\n')
                    count++;
            }

            // If we found a newline boundary, trim everything before it
            if (start > 0)
            {
                // +2 skips past the '\n'
                int cutIndex = start + 2;
                if (cutIndex >= 0 && cutIndex < text.Length)
                {
                    // The appender moves the caret back to the end after this replacement.
                    tb.Text = text.Substring(cutIndex);
                }
            }
        }
    }
}
