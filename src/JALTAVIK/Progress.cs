/*
 * A borderless splash window that shows one status line centred on an image panel. Update replaces
 * the text, recentres the label and repaints at once. The hiding Close shows a final message,
 * waits two seconds and then closes. A click on the panel or label closes it immediately when
 * CloseOnClick is set.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace JALTAVIK {
    public class Progress : Form {
        const int BORDER_WIDTH = 3;


        public Progress(bool closeOnClick) {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Sizes the panel to fill the form less a BORDER_WIDTH margin on every side, replacing
            // the designer's location and size.
            panel.Left = BORDER_WIDTH;
            panel.Top = BORDER_WIDTH;
            panel.Width = this.Width - panel.Left - BORDER_WIDTH;
            panel.Height = this.Height - panel.Top - BORDER_WIDTH;
            panel.BorderStyle = BorderStyle.FixedSingle;
            panel.Click += new EventHandler(panel_Click);

            this.label.AutoSize = true;
            this.label.Top = (panel.Height - label.Height) / 2;
            this.label.TextAlign = ContentAlignment.MiddleCenter;
            this.label.Click += new EventHandler(panel_Click);
            label.Font = new Font(FontFamily.GenericSansSerif, 9);
            panel.Controls.Add(label);
            this.closeOnClick = closeOnClick;
            TextAlignment = ContentAlignment.MiddleCenter;
            Update("created progress window");
        }

        void panel_Click(object sender, EventArgs e) {
            if (CloseOnClick) {
                base.Close();
            }
        }

        public new void Close() {
            Update("finished loading data");
            this.Refresh();
            // Blocks the calling thread for two seconds so the final message stays readable. This
            // method hides Form.Close with new, so calling Close through a Form reference skips
            // the message and the pause.
            Thread.Sleep(2000);
            base.Close();
        }

        public void Update(string message) {
            this.BringToFront();
            label.Text = message;
            // Recentres after setting Text because AutoSize resizes the label to fit the new
            // message.
            label.Left = (panel.Width - label.Width) / 2;
            label.Top = (panel.Height - label.Height) / 2;
            Thread.Sleep(0);
            // Refresh repaints synchronously, so the message appears without waiting for the
            // message loop.
            Refresh();
        }


        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Progress));
            this.panel = new System.Windows.Forms.Panel();
            this.label = new System.Windows.Forms.Label();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel.BackgroundImage")));
            this.panel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel.Controls.Add(this.label);
            this.panel.Location = new System.Drawing.Point(58, 40);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(431, 171);
            this.panel.TabIndex = 0;
            // 
            // label
            // 
            this.label.AutoSize = true;
            this.label.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label.Location = new System.Drawing.Point(189, 72);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(129, 24);
            this.label.TabIndex = 0;
            this.label.Text = "progress label";
            // 
            // Progress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(676, 329);
            this.Controls.Add(this.panel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Progress";
            this.ShowInTaskbar = false;
            this.Text = "Progress";
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private Panel panel;
        private Label label;
        /// <summary>
        /// The constructor overwrites this with its argument.
        /// </summary>
        private bool closeOnClick = true;


        public bool CloseOnClick {
            get { return closeOnClick; }
            set { closeOnClick = value; }
        }

        public ContentAlignment TextAlignment {
            get { return label.TextAlign; }
            set { label.TextAlign = value; }
        }


    }

}
