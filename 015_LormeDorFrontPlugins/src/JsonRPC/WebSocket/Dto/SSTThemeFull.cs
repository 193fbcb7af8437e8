/*
 * Extends the theme with three promo and logo images for one device. The constructor copies the
 * colour and rotation values from the config's theme. It then looks in a folder named after the
 * device's MAC under the plugin data directory and base64-encodes whichever of IdlePromo.jpg,
 * HeaderPromo.jpg and HeaderLogo.jpg it finds there.
 */
namespace LormeDor.Front.Plugins.JsonRPC.WebSocket.Dto
{
    using System;
    using System.IO;
    using LormeDor.Front.Plugins.JsonRPC.DTO;
    using Resto.Front.Api;

    /// <summary>
    /// Расширенная модель темы АСТ
    /// </summary>
    public class SSTThemeFull : SSTTheme
    {
        /// <summary>
        /// Idle promo (base64 string)
        /// </summary>
        /// <value>The idle promo.</value>
        public string idlePromo { set; get; }

        /// <summary>
        /// Header promo (base64 string)
        /// </summary>
        /// <value>The header promo.</value>
        public string headerPromo { set; get; }

        /// <summary>
        /// Header logo (base64 string)
        /// </summary>
        /// <value>The header logo.</value>
        public string headerLogo { set; get; }

        public SSTThemeFull(SSTConfig config)
        {
            background = config.Theme.background;
            elementBackground = config.Theme.elementBackground;
            secondaryTextColor = config.Theme.secondaryTextColor;
            cancelButton = config.Theme.cancelButton;
            acceptButton = config.Theme.acceptButton;
            accent = config.Theme.accent;
            text = config.Theme.text;
            disabledButton = config.Theme.disabledButton;
            rotation = config.Theme.rotation;

            string storagePath = PluginContext.Integration.GetDataStorageDirectoryPath();
            // Colons are stripped from the MAC, so 01:23:45:67:89:AB maps to the folder
            // 0123456789AB. An image is only read when the resulting folder resolves inside the
            // storage directory.
            string dataPath = Path.Combine(storagePath, config.MAC.Replace(":", ""));
            bool insideStorage = IsInsideDirectory(storagePath, dataPath);

            string path = Path.Combine(dataPath, "IdlePromo.jpg");
            
            // A missing file leaves the matching property null, so the client gets no image for
            // it.
            if (insideStorage && File.Exists(path))
            {
                string image = Convert.ToBase64String(File.ReadAllBytes(path));
                idlePromo = image;
            }

            path = Path.Combine(dataPath, "HeaderPromo.jpg");

            if (insideStorage && File.Exists(path))
            {
                string image = Convert.ToBase64String(File.ReadAllBytes(path));
                headerPromo = image;
            }

            path = Path.Combine(dataPath, "HeaderLogo.jpg");

            if (insideStorage && File.Exists(path))
            {
                string image = Convert.ToBase64String(File.ReadAllBytes(path));
                headerLogo = image;
            }
        }

        /// <summary>
        /// Compares normalized absolute paths, each ending in exactly one separator, so C:\data\x
        /// counts as inside C:\data but C:\data2 does not. A path equal to the base counts as
        /// inside, case is ignored, and an empty argument stands for the current directory.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory).TrimEnd(separators) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
