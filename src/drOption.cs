/*
 * Saves and restores settings in an XML file under the local application data folder: a download
 * folder, plus handlers that each hold type, destination and rename text. loadOption fills a
 * TextBox and a three-column ListView from the file. When the file or its downloadFolder element
 * cannot be read, it falls back to the user's documents folder. saveOption writes the same
 * controls back, and File.CreateText there needs the folder made by createDataFolder.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace DRouter {
    class drOption {
        public string defaultDataFolder  = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalriZa", "DRouter");
        public string defaultDataFile    = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalriZa", "DRouter", "DRouter.xml");
        public string defaultDownloadFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        /// <summary>
        /// CreateDirectory also creates missing parent folders and does nothing if the folder
        /// already exists. Only denied access returns false; other IO errors propagate to the
        /// caller.
        /// </summary>
        public bool createDataFolder()
        {
            try
            {
                Directory.CreateDirectory(defaultDataFolder);
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }

            return true;
        }

        public void loadOption(TextBox downloadFolder, ListView conditionList) {
            downloadFolder.Clear();
            conditionList.Items.Clear();

            XmlTextReader drReader = null;
            string element = null;
            bool downloadFolderFound = false;
            int itemCount = 0;

            // Load option
            try {
                drReader = new XmlTextReader(defaultDataFile);
                // A null resolver stops external DTDs and entities from being fetched while
                // reading.
                drReader.XmlResolver = null;

                // Find downloadFolder element
                if (drReader.ReadToFollowing("downloadFolder") == false)
                    throw new System.ApplicationException();

                element = drReader.ReadElementString();
                if (element != null) {
                    downloadFolder.Text = element;
                    downloadFolderFound = true;
                }
                else {
                    downloadFolderFound = false;
                }
            }
            catch {
                // This catch also handles a missing or malformed file. Handlers are then not read
                // at all, leaving the list empty.
                downloadFolder.Text = defaultDownloadFolder;
                downloadFolderFound = false;
            }

            // Load all handler
            if (downloadFolderFound == true) {
                try {
                    // The loop ends only by an exception, for example when no further handler
                    // element exists or a required attribute is missing. The empty catch keeps the
                    // rows added so far. A handler without destination or rename leaves a row that
                    // holds only its type.
                    while (true) {
                        // Find handler element
                        if (drReader.ReadToFollowing("handler") == false)
                            throw new System.ApplicationException();

                        // Get type attribute
                        if (drReader.MoveToAttribute("type") == false)
                            throw new System.ApplicationException();

                        element = null;
                        element = drReader.GetAttribute("type");
                        if (element == null)
                            throw new System.ApplicationException();

                        conditionList.Items.Add(element);

                        // Get destination attribute
                        element = null;
                        element = drReader.GetAttribute("destination");
                        if (element == null)
                            throw new System.ApplicationException();

                        // itemCount is the index of the row just added, so its destination and
                        // rename become that row's second and third columns.
                        conditionList.Items[itemCount].SubItems.Add(element);

                        // Get rename attribute
                        element = null;
                        element = drReader.GetAttribute("rename");
                        if (element == null)
                            throw new System.ApplicationException();

                        conditionList.Items[itemCount].SubItems.Add(element);

                        itemCount++;
                    }
                }
                catch {
                }
            }

            if (drReader != null)
                drReader.Close();
        }

        /// <summary>
        /// Values pass through SecurityElement.Escape, so characters such as ampersands and quotes
        /// are written as entities that the XML reader decodes on load.
        /// </summary>
        public bool saveOption(TextBox downloadFolder, ListView conditionList) {
            StreamWriter drWriter = File.CreateText(defaultDataFile);

            // Write data header
            drWriter.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            drWriter.WriteLine("<drouterOption>");

            // Write downloadFolder element
            drWriter.WriteLine("<downloadFolder>" + System.Security.SecurityElement.Escape(downloadFolder.Text) + "</downloadFolder>");
                       
            // Write all handler
            for (int count = 0; count < conditionList.Items.Count; count++) {
                // When drMisc.registeredVersion is false, only the first handler row is written
                // and the rest are left out of the file.
                if (drMisc.registeredVersion == false && count >= 1)
                    break;

                drWriter.WriteLine("<handler type=\"" + System.Security.SecurityElement.Escape(conditionList.Items[count].SubItems[0].Text)
                                   + "\" destination=\"" + System.Security.SecurityElement.Escape(conditionList.Items[count].SubItems[1].Text)
                                   + "\" rename=\"" + System.Security.SecurityElement.Escape(conditionList.Items[count].SubItems[2].Text)
                                   + "\">");
            }
            
            // Write data end tag
            drWriter.WriteLine("</drouterOption>");

            // Returns true whenever it gets this far; failures such as a missing data folder
            // surface as exceptions from File.CreateText.
            drWriter.Close();
            return true;
        }
    }
}
