/*
 * Keeps the main window's native handle for other code to use and checks for updates. The check
 * reads an XML document whose root has Version and Url elements, records the time of the check in
 * the shared Configuration, and compares that version with the running assembly's version before
 * offering to open the Url.
 */
using Telnoto.FeedReader.Entities;
using System;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace Telnoto.FeedReader
{
    public partial class App : Application
    {
        /// <summary>
        /// Set by MainWindow once its native window exists on load, so it is zero before that
        /// point.
        /// </summary>
        public IntPtr MainWindowHandle { get; set; }

        /// <summary>
        /// Reads the update document named by the UpdateUrl setting and offers to open the download
        /// address of a newer version. Silent, it says nothing when up to date and only traces a
        /// failure.
        /// </summary>
        public void CheckForUpdate(bool silent)
        {
            try
            {
                var document = XDocument.Load(System.Configuration.ConfigurationManager.AppSettings["UpdateUrl"]);
                var version = new Version(document.Root.Element("Version").Value);
                var downloadUrl = document.Root.Element("Url").Value;

                // Stamped and saved before the version comparison, so any document that loads and
                // parses counts as a check even if the user declines. A failure before this point
                // leaves the old time, so a weekly check runs again on the next start.
                Configuration.Instance.LastUpdateCheck = DateTime.Now;
                Configuration.Instance.Save();

                // Version compares each component as a number, so 1.2.10 is newer than 1.2.9.
                if (version > Assembly.GetExecutingAssembly().GetName().Version)
                {
                    var msg = String.Format("La version {0} de FeedReader est disponible. Voulez-vous ouvrir la page de téléchargement ?",
                                            version);

                    if (MessageBox.Show(MainWindow, msg, "FeedReader", MessageBoxButton.YesNo,
                        MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        System.Diagnostics.Process.Start(downloadUrl);
                    }
                }
                else if (!silent)
                {
                    MessageBox.Show(MainWindow, "FeedReader est à jour.", "FeedReader",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // A missing Version or Url element, an unparsable version string or a failed
                // download all end here.
                System.Diagnostics.Trace.TraceError(ex.Format());

                if (!silent)
                {
                    MessageBox.Show(MainWindow, "La recherche de mises à jour a échoué.", "FeedReader",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
