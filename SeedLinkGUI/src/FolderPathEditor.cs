/*
 * A property grid editor for a folder path: editing opens a folder picker, checks that the chosen
 * folder can be written to, and only then stores it as the value.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace SeedLinkGUI
{
    public class FolderPathEditor : PropertyGridBrowseEditor
    {
        public override void BeginEdit()
        {
            // A value that is null or not a string becomes empty, which fails Directory.Exists, so
            // the picker starts in Documents.
            string currentValue = this.Value as string ?? string.Empty;

            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                fbd.Description = "Select backup folder";
                fbd.ShowNewFolderButton = true;
                fbd.SelectedPath = Directory.Exists(currentValue)
                    ? currentValue
                    : Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    string selectedPath = fbd.SelectedPath;

                    // On failure the error is shown and Value keeps its old content.
                    if (!EnsureDirectoryWritable(selectedPath, out string error))
                    {
                        MessageBox.Show(
                            error,
                            "Backup Folder",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                    else
                    {
                        this.Value = selectedPath;
                    }
                }
            }

            // Reached on cancel, on rejection and on success alike.
            this.EndEdit();
        }

        /// <summary>
        /// Creates the folder if it is missing, then creates and deletes a probe file; any
        /// exception returns false together with its message. A folder created here stays even if
        /// the probe fails.
        /// </summary>
        private static bool EnsureDirectoryWritable(string path, out string error)
        {
            error = null;

            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                string testFile = Path.Combine(path, ".nexus_write_test.tmp");

                using (File.Create(testFile)) { }
                File.Delete(testFile);

                return true;
            }
            catch (Exception ex)
            {
                error = "Folder is not writable:\n" + ex.Message;
                return false;
            }
        }
    }
}
