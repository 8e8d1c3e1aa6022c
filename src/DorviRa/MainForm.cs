using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

using JALTAVIK;

namespace DorviRa {
    /// <summary>
    /// EDEN Depth and Days Since Dry
    /// Derives depth and days since dry NetCDF files from stage and DEM NetCDF files
    /// for the quarters selected by the user.
    /// </summary>
    public class MainForm : Form {

        /// <summary>
        /// GUI control gap distance for horizontal axis.
        /// </summary>
        private const Int32 CONTROL_GAP_H = 10;

        /// <summary>
        /// GUI control gap distance for vertical axis (large).
        /// </summary>
        private const Int32 CONTROL_GAP_V_LARGE = 16;

        /// <summary>
        /// GUI control gap distance for vertical axis (medium).
        /// </summary>
        private const Int32 CONTROL_GAP_V_MEDIUM = 5;

        /// <summary>
        /// GUI control gap distance for vertical axis (small).
        /// </summary>
        private const Int32 CONTROL_GAP_V_SMALL = 2;

        /// <summary>
        /// Default width of the application border.
        /// </summary>
        private const Int32 FORM_BORDER_WIDTH = 10;

        /// <summary>
        /// Default button width.
        /// </summary>
        private const Int32 BUTTON_WIDTH = 90;

        /// <summary>
        /// Default button height.
        /// </summary>
        private const Int32 BUTTON_HEIGHT = 35;

        /// <summary>
        /// Default folder browser button height/width
        /// </summary>
        private const Int32 BROWSE_BUTTON_SIDE = 25;

        /// <summary>
        /// Default minimum width of the application window.
        /// </summary>
        private const Int32 MINIMUM_FORM_WIDTH = 400;

        /// <summary>
        /// Default maximum width of the controlPanel.
        /// </summary>
        private const Int32 MAXIMUM_PANEL_WIDTH = 600;

        /// <summary>
        /// Default height of Label-controls.
        /// </summary>
        private const Int32 LABEL_HEIGHT = 17;

        /// <summary>
        /// Default time (in milliseconds) for displayed error/informational messages.
        /// </summary>
        private const Int32 MESSAGE_WAIT_TIME = 3000;

        /// <summary>
        /// Conversion factor from centimeters to centimeters.
        /// </summary>
        private const Double CM_TO_CM = 1.0;

        /// <summary>
        /// Conversion factor from centimeters to meters.
        /// </summary>
        private const Double CM_TO_M = 0.01;

        /// <summary>
        /// Conversion factor from centimeters to feet.
        /// </summary>
        private const Double CM_TO_FEET = 0.032808399;

        /// <summary>
        /// Default font for control labels.
        /// </summary>
        private static Font DEFAULT_FONT = new Font(FontFamily.GenericSansSerif, 8F);

        /// <summary>
        /// Default background color for the application form.
        /// </summary>
        private static Color BACK_COLOR = Color.Beige;

        /// <summary>
        /// Default color for text on controls.
        /// </summary>
        private static Color TEXT_COLOR = Color.Black;

        /// <summary>
        /// Default color for backgrounds on TextBox-controls.
        /// </summary>
        private static Color TEXT_BOX_COLOR = Color.White;

        private bool inQuartersItemCheckHandler;

        private Panel controlPanel;
        private Label netCdfPathLabel;
        private Label exportPathLable;
        private TextBox netCdfPath;
        private TextBox exportFolderPath;
        private Button netCdfPathBrowse;
        private Button exportPathBrowse;
        private GroupBox exportLayersBox;
        private CheckBox depthCheck;
        private CheckBox daysSinceDryCheck;
        private Label quartersLabel;
        private CheckedListBox quarters;
        private Button export;
        private PictureBox about;
        private List<Date> quartersList;
        private List<Date> datesToExport;
        private TimeSeries depth;
        private TimeSeries daysSinceDry;
        //-----------------------------------------------------------------------------
        // Constructors
        //-----------------------------------------------------------------------------

        /// <summary>
        /// Initializes the form and its controls.
        /// </summary>
        public MainForm() {

            // Required by the Windows.Forms designer
            InitializeComponent();
            this.BackColor = BACK_COLOR;

            // Control panel
            controlPanel = new Panel();
            this.Controls.Add(controlPanel);

            // The folder icon is shrunk to 70% of the browse button side. With a side of 25 that
            // gives an image of (Int32)17.5 = 17 pixels square. The same bitmap is shared by both
            // browse buttons.
            Image icon = Properties.Resources.folderopen.ToBitmap();
            Single scaleFactor = 0.7f;

            Image folder = new Bitmap((Int32)(BROWSE_BUTTON_SIDE * scaleFactor), (Int32)(BROWSE_BUTTON_SIDE * scaleFactor ));
            Graphics graphic = Graphics.FromImage(folder);
            graphic.DrawImage(icon, 0, 0, folder.Width, folder.Height);


            // overall modeled event controls
            netCdfPathLabel = new Label();
            netCdfPathLabel.Text = "EDEN grid folder:";
            // This width is overwritten by the layout, because the panel has not been sized yet.
            netCdfPathLabel.Width = controlPanel.Width;
            formatControl(netCdfPathLabel);
            controlPanel.Controls.Add(netCdfPathLabel);

            netCdfPath = new TextBox();
            formatControl(netCdfPath);
            netCdfPath.TextChanged += new EventHandler(netCDFpath_TextChanged);
            controlPanel.Controls.Add(netCdfPath);

            netCdfPathBrowse = new Button();
            netCdfPathBrowse.Image = folder;
            netCdfPathBrowse.Width = BROWSE_BUTTON_SIDE;
            netCdfPathBrowse.Height = BROWSE_BUTTON_SIDE;
            formatControl(netCdfPathBrowse);
            netCdfPathBrowse.Click += new EventHandler(netCdfPathBrowse_Click);
            controlPanel.Controls.Add(netCdfPathBrowse);

            //exportPath controls
            exportPathLable = new Label();
            exportPathLable.Text = "EDEN export folder path";
            exportPathLable.Width = controlPanel.Width;
            formatControl(exportPathLable);
            controlPanel.Controls.Add(exportPathLable);

            exportFolderPath = new TextBox();
            formatControl(exportFolderPath);
            controlPanel.Controls.Add(exportFolderPath);

            exportPathBrowse = new Button();
            exportPathBrowse.Image = folder;
            exportPathBrowse.Width = BROWSE_BUTTON_SIDE;
            exportPathBrowse.Height = BROWSE_BUTTON_SIDE;
            formatControl(exportPathBrowse);
            exportPathBrowse.Click += new EventHandler(exportPathBrowse_Click);
            controlPanel.Controls.Add(exportPathBrowse);

            // export layers controls
            exportLayersBox = new GroupBox();
            exportLayersBox.Text = "series to export:";
            formatControl(exportLayersBox);
            controlPanel.Controls.Add(exportLayersBox);

            depthCheck = new CheckBox();
            depthCheck.Text = "depth";
            formatControl(depthCheck);
            exportLayersBox.Controls.Add(depthCheck);

            daysSinceDryCheck = new CheckBox();
            daysSinceDryCheck.Text = "days since dry";
            formatControl(daysSinceDryCheck);
            exportLayersBox.Controls.Add(daysSinceDryCheck);


            about = new PictureBox();
            about.Image = Properties.Resources.info_logo_sm;
            about.Width = about.Image.Width + 2;
            about.Height = about.Image.Height + 2;
            about.BorderStyle = BorderStyle.FixedSingle;
            about.Click += new EventHandler(about_Click);
            exportLayersBox.Controls.Add(about);

            // quarters controls
            quartersLabel = new Label();
            quartersLabel.Text = "quarters to export:";
            formatControl(quartersLabel);
            controlPanel.Controls.Add(quartersLabel);
            quarters = new CheckedListBox();
            quarters.CheckOnClick = true;
            quarters.ItemCheck += new ItemCheckEventHandler(quarters_ItemCheck);
            quarters.HorizontalScrollbar = true;
            formatControl(quarters);
            controlPanel.Controls.Add(quarters);

            // export control            
            export = new Button();
            export.Text = "export";
            export.Width = BUTTON_WIDTH;
            export.Height = BUTTON_HEIGHT;
            formatControl(export);
            export.Click += new EventHandler(export_Click);
            controlPanel.Controls.Add(export);

            // Main application
            this.Resize += new EventHandler(MainForm_Resize);

            // Set the minimum size of the form
            LayoutForm();
            // The minimum height is the panel height plus the form's non-client height plus 20
            // pixels. LayoutForm must run first so the panel height is known.
            this.MinimumSize = new Size(MINIMUM_FORM_WIDTH, controlPanel.Height + (this.Height - this.ClientRectangle.Height) + 20);
            inQuartersItemCheckHandler = false;

        }

        private void quarters_ItemCheck(object sender, ItemCheckEventArgs e) {

            // SetItemCheckState below raises ItemCheck again. This flag makes those nested calls
            // return at once, so they neither recurse nor undo the state set here.
            if (inQuartersItemCheckHandler) return;

            //just make sure that this is the original call to the event handler (avoids stack overflow)
            inQuartersItemCheckHandler = true;

            //if the "all options" checkbox was checked or unchecked,
            // iterate through all other options and mark/unmark them
            if (e.Index == 0) {

                // ItemCheck fires before the item's state changes, so the current state is the old
                // one and the new state is its opposite.
                CheckState newCheckState;
                //if it is already checked this is a request to UNcheck it
                if (quarters.GetItemCheckState(0) == CheckState.Checked) {
                    newCheckState = CheckState.Unchecked;
                } else {
                    newCheckState = CheckState.Checked;
                }
                for (Int32 i = 1; i < quarters.Items.Count; i++) {
                    quarters.SetItemCheckState(i, newCheckState);
                }


            }//if the first item in the list has been toggled by the user
            //check all other comps to see if they're all marked.
            // if this is the case, mark the "all quarters" checkbox for them
            else {
                Boolean allChecked = true;
                for (Int32 i = 1; i < quarters.Items.Count; i++) {
                    //except, if we're in this particular handler because the user just checked this 
                    //checkbox, do NOT mark the "all Quarters" checkbox
                    if (e.Index == i) {
                        // The toggled item still shows its old state. A currently checked item is
                        // about to become unchecked, so it cannot count toward "all checked".
                        if (quarters.GetItemCheckState(i) == CheckState.Checked) {
                            allChecked = false;
                        }
                    } else {//compaint as normal, but allow the next event to be FALSE if we've unchecked a comp

                        // The other items already hold their final state and are read as they are.
                        if (quarters.GetItemCheckState(i) != CheckState.Checked) {
                            allChecked = false;
                        }
                    }

                }

                //if all the comps are checked, mark the "all Quarters" checkbox for the user
                if (allChecked) {
                    quarters.SetItemCheckState(0, CheckState.Checked);
                }//if some are checked, but not all, do NOT mark the "all quarters" checkbox
                //for the user..
                else {
                    // Unchecking item 0 here does not clear the other items, because the guard
                    // flag blocks the nested handler call.
                    quarters.SetItemCheckState(0, CheckState.Unchecked);
                }
            }

            //end this event
            inQuartersItemCheckHandler = false;

        }

        /// <summary>
        /// Eats user keyboard input on a ComboBox.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The event argument.</param>
        private void comboBox_KeyPress(object sender, KeyPressEventArgs e) {

            // Clear the key sent
            e.KeyChar = '\0';

        }

        private void about_Click(object sender, System.EventArgs e) {
            // The about text uses "&&" so that a single ampersand is shown rather than being taken
            // as a mnemonic marker.
            Progress p = new Progress(true);
            p.TextAlignment = ContentAlignment.MiddleLeft;
            Version v = Assembly.GetExecutingAssembly().GetName().Version;
            p.Update("EDEN Depth&&DaysSinceDry (v" + v.Major + "." + v.Minor + ")\n" +
                "September 2008\n\n" +
                "Habitat Simulation Team\n" +
                "A partnership of agencies, universities, and others\n" +
                "Based at Lakeside Institute\n\n" +
                "Programmer: John Doe\n\n" +
                "For more information, or to obtain the source code for this application, contact Jane\n" +
                "Roe (jane.roe@mail.example).\n\n" +
                "This utility derives EDEN depth and days since dry NetCDF files from EDEN stage and DEM\n" +
                "NetCDF files.\n\n" +
                "This utility relies on the NetCDF library, developed by the University Corporation for\n"+
                "Atmospheric Research/Unidata.");

            p.StartPosition = FormStartPosition.CenterScreen;
            p.Show();
        }
        private void aboutBox_Click(object sender, EventArgs e) {
            ((Progress)sender).Dispose();
        }


        /// <summary>
        /// Formats a control given a standard set of formatting rules.
        /// </summary>
        /// <param name="control">The <see cref="Control">Control</see> to be formatted.</param>
        /// <seealso cref="MainForm.TEXT_BOX_COLOR"/>
        /// <seealso cref="MainForm.TEXT_COLOR"/>
        /// <seealso cref="MainForm.DEFAULT_FONT"/>
        /// <remarks>
        /// This function does not format the size, relative location, or 
        /// any event handling properties of the input control.
        /// </remarks>
        private void formatControl(Control control) {

            // Look and feel
            if (control is TextBox || control is ComboBox) {
                control.BackColor = TEXT_BOX_COLOR;
            }

            control.ForeColor = TEXT_COLOR;
            control.Font = DEFAULT_FONT;

        }

        private void netCdfPathBrowse_Click(object sender, EventArgs e) {
            FolderBrowserDialog diag = new FolderBrowserDialog();
            if (diag.ShowDialog() == DialogResult.OK ) {
                netCdfPath.Text = diag.SelectedPath;
            }

        }
        #region export and helper functions

        private void export_Click(object sender, EventArgs e) {
            // An index of fewer than 2 items means only the "all" entry or nothing, so no quarters
            // were found in the grid folder.
            if (quarters.Items.Count < 2) {
                MessageBox.Show("Please select a valid folder of EDEN grids\nbefore continuing", "EDEN grid folder not selected");
                return;
            }
            if (exportFolderPath.Text.Length <= 0) {//verify that the user has entered an export path
                MessageBox.Show("Please provide folder path for exporting series", "Output Folder Path Is Not Provided");
                return;
            }
            if (!Directory.Exists(exportFolderPath.Text)) {//verify that the export path exists
                MessageBox.Show("Please provide correct folder path for exporting", "Output Folder Path Is Not Correct");
                return;
            }
            if (depthCheck.Checked == false && daysSinceDryCheck.Checked == false) {
                MessageBox.Show("Please select at least one series for export", "No series selected");
                return;
            }

            Int32 qCnt = 0;
            for (Int32 i = 1; i < quarters.Items.Count; i++) {
                if (quarters.GetItemCheckState(i) == CheckState.Checked) {
                    qCnt++;
                }
            }
            if (qCnt == 0) {
                MessageBox.Show("Please select at least one quarter for export", "No quarters selected");

                return;
            }

            //if we made it this far, collect the selected quarters and export them
            this.UseWaitCursor = true;
            Progress p = new Progress(false);
            this.Hide();
            p.StartPosition = FormStartPosition.CenterScreen;
            p.Update("loading data");
            p.Show();

            List<Date> dates = new List<Date>();
            // Item i+1 of the list matches quartersList[i], because item 0 is the "all available
            // quarters" entry. The list and the items must stay in the same order.
            for (Int32 i = 0; i < quartersList.Count; i++) {
                if (quarters.GetItemCheckState(i + 1) == CheckState.Checked) {
                    dates.Add(quartersList[i]);
                }
            }
            // The loop below takes the first and last entries as the range bounds, so this sort
            // must come before it.
            dates.Sort();
            p.Update("loading DEM");
            GeoMap dem = null;
            try {
                dem = this.getDem(netCdfPath.Text, p);
            } catch {
                dem = null;
            }
            if (dem == null) {
                this.UseWaitCursor = false;
                p.Dispose();
                this.Show();
                MessageBox.Show("Unable to load DEM", "Error loading DEM");
                return;
            }

            List<String> loadedFiles = new List<String>();
            List<String> notLoadedFiles = new List<String>();
            GeoMap lastDay=null;
            // Walks every quarter from the earliest to the latest selected one, including
            // unselected quarters between them. Days-since-dry needs that unbroken chain, because
            // each quarter starts from the last map of the quarter before it. Relies on dates
            // being sorted first, so dates[0] is the earliest and the last entry the latest.
            for (Date d = dates[0]; d.isAfter(dates[dates.Count - 1]) == false; d = d.next()) {
                TimeSeries stageSeries = null;
                // Stage is loaded for an unselected quarter only when days-since-dry is wanted.
                // Depth alone needs no carry-over, so gaps between selected quarters are skipped
                // without any file reads.
                if (dates.Contains(d) || daysSinceDryCheck.Checked == true) {
                    try {
                        stageSeries = this.getStageSeries(netCdfPath.Text, p, d);
                    } catch {
                        stageSeries = null;
                    }
                }

                if (stageSeries == null) {
                    // A quarter with no stage file breaks the chain. The next quarter then starts
                    // days-since-dry with no prior map instead of carrying the count forward
                    // across the gap.
                    lastDay = null;
                    
                } else {
                    // The per-cell water depth is stage minus ground elevation. Both the depth
                    // export and the days-since-dry series are built from this one difference.
                    TimeSeries tsMinusDEM = stageSeries - dem;

                    if (depthCheck.Checked == true && dates.Contains(d)) {
                        // Output names follow year_quarter_depth.nc in the export folder. Picking
                        // the same quarter and series again overwrites or collides with the
                        // earlier file of that name.
                        String filePath = Path.Combine(exportFolderPath.Text, d.Year + "_" + d.Q + "_depth.nc");
                        Int32 ncid, status;
                        NetCDF.nc_create(filePath, NetCDF.cmode.NC_NOWRITE, out ncid);
                        NetCDF.writeVariable(ncid, "depth", tsMinusDEM.getMapArray(), tsMinusDEM.getDates()[0]);
                        status = NetCDF.nc_close(ncid);
                        // A file counts as written only when the close call returns status 0. The
                        // create and write return values are not checked here.
                        if (status == 0) {
                            loadedFiles.Add(filePath);
                        } else {
                            notLoadedFiles.Add(filePath);
                        }
                    }

                    if (daysSinceDryCheck.Checked == true) {
                        // Built from this quarter's depth plus the previous quarter's final map,
                        // so the days-since-dry count continues across quarter boundaries.
                        TimeSeries ts = new TimeSeries(tsMinusDEM, lastDay);

                        List<Date> dsdDates = ts.getDates();
                        // The last map of this quarter is kept as the seed for the next quarter.
                        // It is updated even when this quarter is not exported, which keeps the
                        // chain unbroken.
                        lastDay = ts.getMap(dsdDates[dsdDates.Count - 1]);

                        if (dates.Contains(d)) {
                            String filePath = Path.Combine(exportFolderPath.Text, d.Year + "_" + d.Q + "_dsd.nc");
                            Int32 ncid, status;
                            NetCDF.nc_create(filePath, NetCDF.cmode.NC_NOWRITE, out ncid);
                            NetCDF.writeVariable(ncid, "days_since_dry", ts.getMapArray(), ts.getDates()[0]);
                            status = NetCDF.nc_close(ncid);
                            if (status == 0) {
                                loadedFiles.Add(filePath);
                            } else {
                                notLoadedFiles.Add(filePath);
                            }
                        }
                    }
                }
                // Each quarter's grids are large and are dropped at the end of the iteration.
                // Collecting here keeps peak memory near one quarter's worth while walking many
                // quarters.
                GC.Collect();
            }
            
            p.Dispose();
            this.Show();
            String alert = "";
            if (loadedFiles.Count > 0) {
                alert += "The following files were successfully written:\n\n";
                for (Int32 i = 0; i < loadedFiles.Count; i++) {
                    alert += loadedFiles[i] + "\n";
                }
                if (notLoadedFiles.Count > 0) {
                    alert += "\n\n\n";
                }
            }
            if (notLoadedFiles.Count > 0) {
                alert += "The following files were unable to be written:\n\n";
                for (Int32 i = 0; i < notLoadedFiles.Count; i++) {
                    alert += notLoadedFiles[i] + "\n";
                }
            }

            this.UseWaitCursor = false;
            MessageBox.Show(alert, "Output results");
        }

        private TimeSeries getStageSeries(String netCdfPath, Progress p, Date quarter) {
            String[] netCDFs = Directory.GetFiles(netCdfPath, "*.nc");
            TimeSeries ts = null;
            for (Int32 i = 0; i < netCDFs.Length && ts == null; i++) {
                try {
                    p.Update("reading " + netCDFs[i]);
                    Int32 ncid;
                    // The open result is not checked. A failure inside the try only skips this
                    // file.
                    NetCDF.nc_open(netCDFs[i], NetCDF.cmode.NC_NOCLOBBER, out ncid);
                    List<Date> dates = NetCDF.getDates(ncid);
                    NetCDF.nc_close(ncid);
                    if (dates != null && dates.Count > 0) {
                    // A stage file is matched to a quarter only by the month and year of its first
                    // time step. The first file that matches and loads is used, and any later
                    // match is ignored.
                    if ((dates[0].Month == 1 && quarter.Q == Date.Quarter.q1) ||
                        (dates[0].Month == 4 && quarter.Q == Date.Quarter.q2) ||
                        (dates[0].Month == 7 && quarter.Q == Date.Quarter.q3) ||
                        (dates[0].Month == 10 && quarter.Q == Date.Quarter.q4)) {
                        if (dates[0].Year == quarter.Year) {
                            // This constructor can throw for files that are not stage series. The
                            // catch below skips them so the search goes on.
                            ts = new TimeSeries(netCDFs[i], "stage", true);
                        }
                    }
                    }
                } catch {
                    //skip .nc files that are not stage time series
                }
                
            }
            return ts;
        }

        private GeoMap getDem(String path, Progress p) {
            String[] netCDFs = Directory.GetFiles(path, "*.nc");
            GeoMap dem = null;
            for (Int32 i = 0; i < netCDFs.Length && dem == null; i++) {
                try {
                    p.Update("reading " + netCDFs[i]);
                    // The first .nc file that loads as a "dem" variable is taken as the DEM. Files
                    // that fail to load are skipped.
                    dem = new GeoMap(netCDFs[i], "dem");
                } catch {
                    //skip .nc files that are not dem maps
                }
            }
            return dem;
        }

        #endregion export and helper functions


        /// <summary>
        /// Handles the Resize event for the MainForm.
        /// </summary>
        /// <remarks>
        /// The control panel is stretched across the client area within a maximum of 600 pixels,
        /// its controls are laid out from top to bottom, and the panel is centered vertically.
        /// </remarks>
        private void MainForm_Resize(object sender, EventArgs e) {
            LayoutForm();
        }

        private void LayoutForm()
        {
            Int32 left, width;

            left = MainForm.CONTROL_GAP_H;
            width = this.ClientRectangle.Width - MainForm.CONTROL_GAP_H * 2;

            // Adjust width of the control panel to take up most of the client area of
            // the MainForm, but no wider than the maximum panel width.
            if (width > MAXIMUM_PANEL_WIDTH)
            {
                width = MAXIMUM_PANEL_WIDTH;
                left = (this.ClientRectangle.Width - width) / 2;
            }
            controlPanel.Left = left;
            controlPanel.Width = width;
            // overall DEM and stage directory controls
            netCdfPathLabel.Height = MainForm.LABEL_HEIGHT;
            netCdfPathLabel.Left = 0;
            netCdfPathLabel.Top = 0;

            netCdfPathBrowse.Left = controlPanel.ClientRectangle.Width - netCdfPathBrowse.Width;
            netCdfPathBrowse.Top = netCdfPathLabel.Bottom;

            netCdfPath.Left = 0;
            netCdfPath.Top = netCdfPathBrowse.Top;
            netCdfPath.Width = netCdfPathBrowse.Left - netCdfPath.Left - MainForm.CONTROL_GAP_H;

            //exportPath lables
            exportPathLable.Height = MainForm.LABEL_HEIGHT;
            exportPathLable.Left = 0;
            exportPathLable.Top = netCdfPathBrowse.Bottom + CONTROL_GAP_V_MEDIUM;

            exportPathBrowse.Left = controlPanel.ClientRectangle.Width - exportPathBrowse.Width;
            exportPathBrowse.Top = exportPathLable.Bottom;

            exportFolderPath.Left = 0;
            exportFolderPath.Top = exportPathBrowse.Top;
            exportFolderPath.Width = exportPathBrowse.Left - exportFolderPath.Left - MainForm.CONTROL_GAP_H;

            // export layers check boxes
            exportLayersBox.Left = 0;
            exportLayersBox.Top = exportFolderPath.Bottom + CONTROL_GAP_V_LARGE;
            exportLayersBox.Width = controlPanel.ClientRectangle.Width - exportLayersBox.Left;

            about.Top = CONTROL_GAP_V_LARGE;
            about.Left = exportLayersBox.ClientSize.Width - about.Width - 5;
            exportLayersBox.Height = about.Bottom + CONTROL_GAP_V_MEDIUM;

            // Centers the two stacked checkboxes, with their 2-pixel gap, inside the group box,
            // then shifts them down 5 pixels.
            depthCheck.Top = (exportLayersBox.ClientSize.Height - depthCheck.Height - daysSinceDryCheck.Height - CONTROL_GAP_V_SMALL) / 2 + 5;
            daysSinceDryCheck.Top = depthCheck.Bottom + CONTROL_GAP_V_SMALL;
            // AutoSize is turned on before the widths are read, so maxWidth reflects the text
            // width that sets the horizontal centering.
            depthCheck.AutoSize = daysSinceDryCheck.AutoSize = true;
            Int32 maxWidth = depthCheck.Width;
            if (daysSinceDryCheck.Width > maxWidth)
            {
                maxWidth = daysSinceDryCheck.Width;
            }
             
            // Centers the wider checkbox in the space to the left of the about icon.
            daysSinceDryCheck.Left = depthCheck.Left = (about.Left - maxWidth) / 2 + 5;

            //quarters list
            quartersLabel.Top = exportLayersBox.Bottom + CONTROL_GAP_V_LARGE;
            quartersLabel.Height = MainForm.LABEL_HEIGHT;
            quartersLabel.Width = controlPanel.ClientSize.Width - quartersLabel.Left;

            quarters.Top = quartersLabel.Bottom + CONTROL_GAP_V_SMALL;
            quarters.Height = 204;
            quarters.Width = controlPanel.ClientSize.Width - quarters.Left;

            // export button
            export.Top = quarters.Bottom + CONTROL_GAP_V_MEDIUM;
            export.Left = (controlPanel.ClientRectangle.Width - export.Width) / 2;

            // Set the height of the control panel and center it on the form
            controlPanel.Height = export.Bottom;
            // The panel is centered vertically. When the client area is shorter than the panel,
            // this value is negative.
            controlPanel.Top = (this.ClientRectangle.Height - controlPanel.Height) / 2;

        }

        /// <summary>
        /// Lists a quarter only when the stage time steps begin in the quarter's first month and
        /// end in its last month. The "all" entry is added only when at least one quarter is found,
        /// so the list is empty otherwise.
        /// </summary>
        private void loadDates(String path) {
            if (Directory.Exists(path)) {
                String[] netCDFs = Directory.GetFiles(path, "*.nc");
                quartersList = new List<Date>();
                for (Int32 i = 0; i < netCDFs.Length; i++) {
                    Int32 ncid;
                    // This open is not inside a try, so a file that cannot be opened makes the
                    // exception escape this method.
                    NetCDF.nc_open(netCDFs[i], NetCDF.cmode.NC_NOWRITE, out ncid);
                    if (NetCDF.CheckVariable(ncid, "stage")) {
                        List<Date> ds = NetCDF.getDates(ncid);
                        try {
                            //test if time steps fall in one quarter for this dataset
                            if (ds[0].Month == 1 && ds[ds.Count - 1].Month == 3) {
                                quartersList.Add(new Date(ds[0].Year, Date.Quarter.q1));
                            } else if (ds[0].Month == 4 && ds[ds.Count - 1].Month == 6) {
                                quartersList.Add(new Date(ds[0].Year, Date.Quarter.q2));
                            } else if (ds[0].Month == 7 && ds[ds.Count - 1].Month == 9) {
                                quartersList.Add(new Date(ds[0].Year, Date.Quarter.q3));
                            } else if (ds[0].Month == 10 && ds[ds.Count - 1].Month == 12 ) {
                                quartersList.Add(new Date(ds[0].Year, Date.Quarter.q4));
                            }
                        } catch {//datasets with only one time step will be index Out Of Range...
                        }
                    }
                    NetCDF.nc_close(ncid);
                }
                if (quartersList.Count == 0) {
                    return;
                }
                // Sorting keeps the displayed order aligned with quartersList, which export_Click
                // depends on.
                quartersList.Sort();
                quarters.Items.Add("all available quarters");
                for (Int32 i = 0; i < quartersList.Count; i++) {
                    quarters.Items.Add(quartersList[i].ForDisplay);
                }
            }
        }

        private void netCDFpath_TextChanged(object sender, EventArgs e) {
            // Items are cleared first, so an invalid path leaves the list empty. Export then stops
            // at its item-count check.
            this.quarters.Items.Clear();
            loadDates(netCdfPath.Text);
        }

        private void exportPathBrowse_Click(object sender, EventArgs e) {
            FolderBrowserDialog diag = new FolderBrowserDialog();
            if (diag.ShowDialog() == DialogResult.OK) {
                exportFolderPath.Text = diag.SelectedPath;
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.SuspendLayout();
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(257, 399);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EDEN Depth&DaysSinceDry";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
