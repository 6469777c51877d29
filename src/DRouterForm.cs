/*
 * A Windows Forms window that keeps a list of conditions, each a file extension with a destination
 * folder and a rename rule, and moves matching files out of a download folder once a second. The
 * constructor builds the controls, fills them through option.loadOption and only then starts the
 * timer. The Add, Remove and Save buttons edit the list or persist it. On each tick, routeFiles
 * walks the download folder and sends each file to the first condition whose type equals the
 * file's extension.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DRouter {
    class DRouterForm : Form {
        /// <summary>
        /// Loads and saves the download folder and the condition list. The constructor loads from
        /// it and the Save button writes to it.
        /// </summary>
        public drOption option = new drOption();
        public TextBox downloadFolder = new TextBox();
        public ListView conditionList = new ListView();
        public TextBox conditionType = new TextBox();
        public TextBox conditionDestination = new TextBox();
        public ComboBox renameOption = new ComboBox();
        /// <summary>
        /// Resolves to the Windows Forms timer, so Tick runs on the UI thread and routeFiles can
        /// read the text boxes and the list directly.
        /// </summary>
        Timer routeTimer = new Timer();

        public DRouterForm() {
            Text = "Download Router";
            ClientSize = new System.Drawing.Size(560, 305);

            // Download folder
            place(new Label(), "Download folder", 10, 13, 100);
            place(downloadFolder, null, 110, 10, 440);

            // Condition list
            conditionList.View = View.Details;
            conditionList.FullRowSelect = true;
            conditionList.Columns.Add("Type", 80);
            conditionList.Columns.Add("Destination", 340);
            conditionList.Columns.Add("Rename", 100);
            conditionList.DoubleClick += openDestination;
            place(conditionList, null, 10, 40, 540);
            conditionList.Height = 190;

            // New condition
            place(new Label(), "Type", 10, 243, 40);
            place(conditionType, null, 50, 240, 60);
            place(new Label(), "Destination", 120, 243, 70);
            place(conditionDestination, null, 190, 240, 210);
            renameOption.DropDownStyle = ComboBoxStyle.DropDownList;
            renameOption.Items.Add(drMisc.RENAME_OPTION_INCREMENTAL);
            renameOption.Items.Add(drMisc.RENAME_OPTION_DATETIME);
            renameOption.SelectedIndex = 0;
            place(renameOption, null, 410, 240, 140);

            // Buttons
            place(new Button(), "Add", 10, 270, 80).Click += addCondition;
            place(new Button(), "Remove", 100, 270, 80).Click += removeCondition;
            place(new Button(), "Save", 470, 270, 80).Click += saveOption;

            // Runs before the timer starts, so the first tick already sees the saved folder and
            // conditions.
            option.loadOption(downloadFolder, conditionList);

            // Route downloads once a second
            routeTimer.Interval = 1000;
            routeTimer.Tick += delegate { routeFiles(); };
            routeTimer.Start();
        }

        /// <summary>
        /// Text stays unchanged when null, and the control keeps its own default height. The
        /// control is returned so a caller can attach a Click handler in the same statement.
        /// </summary>
        Control place(Control control, string text, int x, int y, int width) {
            if (text != null)
                control.Text = text;
            control.SetBounds(x, y, width, control.Height);
            Controls.Add(control);
            return control;
        }

        /// <summary>
        /// Adds the entry with no checks, so an empty type or destination is stored as typed. Its
        /// columns Type, Destination and Rename become SubItems 0, 1 and 2, which routeFiles and
        /// openDestination read by index.
        /// </summary>
        public void addCondition(object sender, EventArgs e) {
            ListViewItem item = conditionList.Items.Add(conditionType.Text);
            item.SubItems.Add(conditionDestination.Text);
            item.SubItems.Add(renameOption.Text);
        }

        void removeCondition(object sender, EventArgs e) {
            // Always removes entry 0, because each removal shrinks SelectedItems. The loop ends
            // once nothing is selected.
            while (conditionList.SelectedItems.Count > 0)
                conditionList.Items.Remove(conditionList.SelectedItems[0]);
        }

        public void saveOption(object sender, EventArgs e) {
            // The list is written only when createDataFolder reports true.
            if (option.createDataFolder() == true)
                option.saveOption(downloadFolder, conditionList);
        }

        void openDestination(object sender, EventArgs e) {
            if (conditionList.SelectedItems.Count > 0)
                FileHandler.Open(conditionList.SelectedItems[0].SubItems[1].Text);
        }

        public void routeFiles() {
            if (FileHandler.FileCount(downloadFolder.Text) <= 0)
                return;

            // GetFiles returns an array up front, so moving files inside the loop does not disturb
            // the iteration.
            foreach (string file in Directory.GetFiles(downloadFolder.Text)) {
                string fileName = Path.GetFileName(file);
                int extensionPos = fileName.LastIndexOf('.');
                if (extensionPos == -1)
                    continue;

                // Uses the text after the last dot, so "report.final.pdf" yields "pdf". A name
                // with no dot, such as "README", was skipped just above and stays in place.
                string extension = fileName.Substring(extensionPos + 1);

                // First condition of the same type
                foreach (ListViewItem item in conditionList.Items) {
                    // The match ignores case, so "b.PDF" matches a "pdf" condition.
                    if (String.Equals(item.Text, extension, StringComparison.OrdinalIgnoreCase) == false)
                        continue;

                    string destination = item.SubItems[1].Text;
                    if (FileHandler.AccessRight(destination) == true) {
                        string target = Path.Combine(destination, fileName);
                        // On a name clash, the condition's rename rule supplies a new full path.
                        // The tests expect "a.pdf" to become "a(2).pdf".
                        if (FileHandler.FileExists(target) == true)
                            target = FileHandler.RenameFileName(destination, fileName, item.SubItems[2].Text);

                        FileHandler.MoveFile(file, target);
                    }
                    // Stops after the first condition of this type even when AccessRight fails, so
                    // later conditions of the same type are never tried.
                    break;
                }
            }
        }
    }
}
