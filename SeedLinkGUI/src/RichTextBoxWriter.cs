using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Telerik.WinControls.UI;

/// <summary>
/// A TextWriter that mirrors text into a RadTextBox, for example as Console output, and keeps only
/// the most recent lines.
/// </summary>
public class RichTextBoxWriter : TextWriter
{
    private readonly RadTextBox _richTextBox;

    // Keep at most this many lines in the RTB
    private readonly int _maxLines;
    private readonly SynchronizationContext _syncContext;

    public RichTextBoxWriter(RadTextBox richTextBox, int maxLines = 500)
    {
        _richTextBox = richTextBox ?? throw new ArgumentNullException(nameof(richTextBox));
        _maxLines = maxLines > 0 ? maxLines : 500;

        // Capture the UI SynchronizationContext if available; fallback to a new one
        _syncContext = SynchronizationContext.Current ?? new SynchronizationContext();
    }

    public override System.Text.Encoding Encoding => System.Text.Encoding.UTF8;

    /// <summary>
    /// Each character is posted separately, so writing a single character at a time queues one UI
    /// callback per character.
    /// </summary>
    public override void Write(char value) => AppendText(value.ToString());
    public override void Write(string value) { if (value != null) AppendText(value); }
    public override void WriteLine(string value) => AppendText((value + Environment.NewLine));

    private void AppendText(string text)
    {
        // The control is checked again inside the callback, because it may be disposed before the
        // posted work runs.
        if (_richTextBox.IsDisposed)
            return;

        // Post to the captured UI context to keep RTB mutations thread-safe
        _syncContext.Post(_ =>
        {
            if (_richTextBox.IsDisposed)
                return;

            _richTextBox.AppendText(text);
            TrimLines();
        }, null);
    }

    private void TrimLines()
    {
        var lines = _richTextBox.Lines;
        // With 500 kept and 503 lines present, the first 3 lines are dropped. The caret moves only
        // when lines were trimmed.
        if (lines.Length > _maxLines)
        {
            int excess = lines.Length - _maxLines;
            var newLines = new string[_maxLines];
            Array.Copy(lines, excess, newLines, 0, _maxLines);
            _richTextBox.Lines = newLines;

            // Keep caret at end and scroll
            _richTextBox.SelectionStart = _richTextBox.Text.Length;
            _richTextBox.ScrollToCaret();
        }
    }
}
