/*
 * Returns the app's folders Nexus and Nexus/Recording under the user's roaming application data.
 * Each is created on demand, so callers can write into the returned path directly.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace SeedLinkGUI
{
    public class dxHelper
    {
        public static string Dir_NexusApp()
        {
            string basePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Nexus"
            );

            // CreateDirectory also creates missing parent folders.
            if (!Directory.Exists(basePath))
                Directory.CreateDirectory(basePath);

            return basePath;
        }
        public static string Dir_NexusRecording()
        {
            // Get the AppData path
            string basePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Nexus",
                "Recording"
            );

            // Ensure the directory exists
            if (!Directory.Exists(basePath))
                Directory.CreateDirectory(basePath);

            return basePath;
        }
    }
}
