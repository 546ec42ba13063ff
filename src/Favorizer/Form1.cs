/*
 * Builds the export job from the window's settings and runs Favorizer.RunProcess on a background
 * thread, then writes the HTML back on the UI thread. Export creates a Template, either loaded
 * from the chosen file or set to one of the two built-in texts, and a fresh Favorizer and event
 * pair. The worker reports through _DelegateProgress, bound to UpdateProgress, and
 * _DelegateThreadFinished, bound to ThreadFinished. ThreadFinished writes the output through the
 * worker's RootFolder. Cancel sets _eventStop and waits for the thread to end or for
 * _eventStopped.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Favorizer
{
	/// <summary>
	/// The main window: picks the output file and template, and runs the export on a worker thread.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblOutputFile;
		private System.Windows.Forms.TextBox txtOutputFile;
		private System.Windows.Forms.Button btnBrowseOutput;
		private System.Windows.Forms.GroupBox grpTemplate;
		private System.Windows.Forms.RadioButton rbIEExport;
		private System.Windows.Forms.RadioButton rbCollapsing;
		private System.Windows.Forms.RadioButton rbCustom;
		private System.Windows.Forms.TextBox txtTemplateFile;
		private System.Windows.Forms.Button btnBrowseTemplate;
		private System.Windows.Forms.CheckBox chkIcons;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.Button btnExport;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnAbout;
		private System.Windows.Forms.Button btnDumpBinary;
		private System.Windows.Forms.Button btnDumpParsed;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		// Called by the worker through Invoke.
		public DelegateProcessingFinished _DelegateThreadFinished;
		public DelegateUpdateProgress _DelegateProgress;

		/// <summary>
		/// Each Export replaces these five fields, so ThreadFinished and Cancel always act on the
		/// most recent run.
		/// </summary>
		private Favorizer _favorizer;
		private Template _template;
		private Thread _thread;
		private ManualResetEvent _eventStop;
		private ManualResetEvent _eventStopped;

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Bound once to this form's methods, so an Invoke through them runs UpdateProgress and
			// ThreadFinished on the window's thread.
			_DelegateThreadFinished = new DelegateProcessingFinished(ThreadFinished);
			_DelegateProgress = new DelegateUpdateProgress(UpdateProgress);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblOutputFile = new System.Windows.Forms.Label();
			this.txtOutputFile = new System.Windows.Forms.TextBox();
			this.btnBrowseOutput = new System.Windows.Forms.Button();
			this.grpTemplate = new System.Windows.Forms.GroupBox();
			this.rbIEExport = new System.Windows.Forms.RadioButton();
			this.rbCollapsing = new System.Windows.Forms.RadioButton();
			this.rbCustom = new System.Windows.Forms.RadioButton();
			this.txtTemplateFile = new System.Windows.Forms.TextBox();
			this.btnBrowseTemplate = new System.Windows.Forms.Button();
			this.chkIcons = new System.Windows.Forms.CheckBox();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.lblStatus = new System.Windows.Forms.Label();
			this.btnExport = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnAbout = new System.Windows.Forms.Button();
			this.btnDumpBinary = new System.Windows.Forms.Button();
			this.btnDumpParsed = new System.Windows.Forms.Button();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.grpTemplate.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblOutputFile
			// 
			this.lblOutputFile.Location = new System.Drawing.Point(16, 16);
			this.lblOutputFile.Name = "lblOutputFile";
			this.lblOutputFile.Size = new System.Drawing.Size(312, 16);
			this.lblOutputFile.TabIndex = 0;
			this.lblOutputFile.Text = "Output file:";
			// 
			// txtOutputFile
			// 
			this.txtOutputFile.Location = new System.Drawing.Point(16, 34);
			this.txtOutputFile.Name = "txtOutputFile";
			this.txtOutputFile.Size = new System.Drawing.Size(312, 20);
			this.txtOutputFile.TabIndex = 1;
			this.txtOutputFile.Text = "";
			// 
			// btnBrowseOutput
			// 
			this.btnBrowseOutput.Location = new System.Drawing.Point(336, 32);
			this.btnBrowseOutput.Name = "btnBrowseOutput";
			this.btnBrowseOutput.TabIndex = 2;
			this.btnBrowseOutput.Text = "Browse...";
			this.btnBrowseOutput.Click += new System.EventHandler(this.btnBrowseOutput_Click);
			// 
			// grpTemplate
			// 
			this.grpTemplate.Controls.Add(this.rbIEExport);
			this.grpTemplate.Controls.Add(this.rbCollapsing);
			this.grpTemplate.Controls.Add(this.rbCustom);
			this.grpTemplate.Controls.Add(this.txtTemplateFile);
			this.grpTemplate.Controls.Add(this.btnBrowseTemplate);
			this.grpTemplate.Location = new System.Drawing.Point(16, 64);
			this.grpTemplate.Name = "grpTemplate";
			this.grpTemplate.Size = new System.Drawing.Size(395, 96);
			this.grpTemplate.TabIndex = 3;
			this.grpTemplate.TabStop = false;
			this.grpTemplate.Text = "Template";
			// 
			// rbIEExport
			// 
			this.rbIEExport.Checked = true;
			this.rbIEExport.Location = new System.Drawing.Point(12, 18);
			this.rbIEExport.Name = "rbIEExport";
			this.rbIEExport.Size = new System.Drawing.Size(280, 20);
			this.rbIEExport.TabIndex = 0;
			this.rbIEExport.TabStop = true;
			this.rbIEExport.Text = "Internet Explorer export format";
			// 
			// rbCollapsing
			// 
			this.rbCollapsing.Location = new System.Drawing.Point(12, 42);
			this.rbCollapsing.Name = "rbCollapsing";
			this.rbCollapsing.Size = new System.Drawing.Size(280, 20);
			this.rbCollapsing.TabIndex = 1;
			this.rbCollapsing.Text = "Collapsing folders";
			// 
			// rbCustom
			// 
			this.rbCustom.Location = new System.Drawing.Point(12, 66);
			this.rbCustom.Name = "rbCustom";
			this.rbCustom.Size = new System.Drawing.Size(100, 20);
			this.rbCustom.TabIndex = 2;
			this.rbCustom.Text = "Template file:";
			// 
			// txtTemplateFile
			// 
			this.txtTemplateFile.Location = new System.Drawing.Point(112, 66);
			this.txtTemplateFile.Name = "txtTemplateFile";
			this.txtTemplateFile.Size = new System.Drawing.Size(192, 20);
			this.txtTemplateFile.TabIndex = 3;
			this.txtTemplateFile.Text = "";
			// 
			// btnBrowseTemplate
			// 
			this.btnBrowseTemplate.Location = new System.Drawing.Point(312, 64);
			this.btnBrowseTemplate.Name = "btnBrowseTemplate";
			this.btnBrowseTemplate.TabIndex = 4;
			this.btnBrowseTemplate.Text = "Browse...";
			this.btnBrowseTemplate.Click += new System.EventHandler(this.btnBrowseTemplate_Click);
			// 
			// chkIcons
			// 
			this.chkIcons.Location = new System.Drawing.Point(16, 168);
			this.chkIcons.Name = "chkIcons";
			this.chkIcons.Size = new System.Drawing.Size(312, 20);
			this.chkIcons.TabIndex = 4;
			this.chkIcons.Text = "Download site icons";
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(16, 196);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(395, 16);
			this.progressBar.TabIndex = 5;
			// 
			// lblStatus
			// 
			this.lblStatus.Location = new System.Drawing.Point(16, 216);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(395, 16);
			this.lblStatus.TabIndex = 6;
			this.lblStatus.Text = "Ready";
			// 
			// btnExport
			// 
			this.btnExport.Location = new System.Drawing.Point(16, 244);
			this.btnExport.Name = "btnExport";
			this.btnExport.TabIndex = 7;
			this.btnExport.Text = "Export";
			this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Enabled = false;
			this.btnCancel.Location = new System.Drawing.Point(96, 244);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 8;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnAbout
			// 
			this.btnAbout.Location = new System.Drawing.Point(176, 244);
			this.btnAbout.Name = "btnAbout";
			this.btnAbout.TabIndex = 9;
			this.btnAbout.Text = "About";
			this.btnAbout.Click += new System.EventHandler(this.btnAbout_Click);
			// 
			// btnDumpBinary
			// 
			this.btnDumpBinary.Location = new System.Drawing.Point(256, 244);
			this.btnDumpBinary.Name = "btnDumpBinary";
			this.btnDumpBinary.TabIndex = 10;
			this.btnDumpBinary.Text = "Dump order";
			this.btnDumpBinary.Click += new System.EventHandler(this.btnDumpBinary_Click);
			// 
			// btnDumpParsed
			// 
			this.btnDumpParsed.Location = new System.Drawing.Point(336, 244);
			this.btnDumpParsed.Name = "btnDumpParsed";
			this.btnDumpParsed.TabIndex = 11;
			this.btnDumpParsed.Text = "Dump parsed";
			this.btnDumpParsed.Click += new System.EventHandler(this.btnDumpParsed_Click);
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.Filter = "HTML files (*.htm;*.html)|*.htm;*.html|All files (*.*)|*.*";
			// 
			// openFileDialog
			// 
			this.openFileDialog.Filter = "Template files (*.htm;*.html;*.txt)|*.htm;*.html;*.txt|All files (*.*)|*.*";
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(428, 280);
			this.Controls.Add(this.lblOutputFile);
			this.Controls.Add(this.txtOutputFile);
			this.Controls.Add(this.btnBrowseOutput);
			this.Controls.Add(this.grpTemplate);
			this.Controls.Add(this.chkIcons);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.btnExport);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnAbout);
			this.Controls.Add(this.btnDumpBinary);
			this.Controls.Add(this.btnDumpParsed);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.Text = "Favorizer";
			this.grpTemplate.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		private void btnBrowseOutput_Click(object sender, System.EventArgs e)
		{
			if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
				txtOutputFile.Text = saveFileDialog.FileName;
		}

		private void btnBrowseTemplate_Click(object sender, System.EventArgs e)
		{
			if (openFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				txtTemplateFile.Text = openFileDialog.FileName;
				// Choosing a file also selects the custom option, so the next Export reads that
				// file.
				rbCustom.Checked = true;
			}
		}

		private void btnExport_Click(object sender, System.EventArgs e)
		{
			// The custom template file is read here, at Export time, so later edits to it need
			// another Export.
			if (rbCustom.Checked)
				_template = new Template(txtTemplateFile.Text);
			else
			{
				_template = new Template();
				_template.TemplateText = rbIEExport.Checked ? Template.IEExportTemplate : Template.CollapsingFolderTemplate;
			}

			// Icons are saved beside the output file.
			string targetFolder = Path.GetDirectoryName(Path.GetFullPath(txtOutputFile.Text));
			// A new unsignalled pair is made for each run, so a stop left set by an earlier Cancel
			// cannot end the new worker at once.
			_eventStop = new ManualResetEvent(false);
			_eventStopped = new ManualResetEvent(false);
			// Icons are requested only when the box is ticked and the template has an <iconurl/>
			// tag. IEExportTemplate has none, so choosing it passes false even with the box
			// ticked.
			_favorizer = new Favorizer(this, chkIcons.Checked && _template.HasIcons, targetFolder, _eventStop, _eventStopped);
			_thread = new Thread(new ThreadStart(_favorizer.RunProcess));
			// A background thread does not keep the process alive after the window closes.
			_thread.IsBackground = true;

			// Export is disabled before the thread starts, so a second click cannot start a second
			// worker over the same fields.
			btnExport.Enabled = false;
			btnCancel.Enabled = true;
			lblStatus.Text = "Exporting...";
			_thread.Start();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// The loop below waits in 100 ms slices and stops once the thread has ended or has
			// signalled _eventStopped.
			_eventStop.Set();
			// The worker may be waiting on Invoke, so messages keep being pumped until it stops.
			while (_thread.IsAlive && !_eventStopped.WaitOne(100, false))
				Application.DoEvents();
			// Cancel never calls WriteFile, so a cancelled run leaves no output file.
			ResetWindow();
			lblStatus.Text = "Cancelled";
		}

		private void btnAbout_Click(object sender, System.EventArgs e)
		{
			About about = new About();
			about.ShowDialog(this);
			about.Dispose();
		}

		private void btnDumpBinary_Click(object sender, System.EventArgs e)
		{
			// Both dump buttons run on the UI thread, with no icons, no target folder and no stop
			// events.
			new Favorizer(this, false, null, null, null).WriteBinaryToFile();
		}

		private void btnDumpParsed_Click(object sender, System.EventArgs e)
		{
			new Favorizer(this, false, null, null, null).WriteHexToFile();
		}

		private void UpdateProgress(string action, int percent)
		{
			// For example, action "Reading" and percent 40 show "Reading (40%)". The bar keeps its
			// default 0 to 100 range, so percent must stay inside it.
			lblStatus.Text = string.Format("{0} ({1}%)", action, percent);
			progressBar.Value = percent;
		}

		private void ThreadFinished()
		{
			// This runs on the UI thread after the worker has filled RootFolder, and it uses the
			// text box as it reads now.
			_favorizer.WriteFile(txtOutputFile.Text, _template, _favorizer.RootFolder);
			ResetWindow();
			lblStatus.Text = "Exported to " + txtOutputFile.Text;
		}

		/// <summary>
		/// Shared by finish and cancel, so both leave the buttons and bar in the same ready state.
		/// </summary>
		private void ResetWindow()
		{
			btnExport.Enabled = true;
			btnCancel.Enabled = false;
			progressBar.Value = 0;
		}
	}
}
