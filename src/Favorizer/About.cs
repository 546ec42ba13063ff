using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;

namespace Favorizer
{
	/// <summary>
	/// Summary description for About.
	/// </summary>
	public class About : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblCopyright;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.LinkLabel lnkBlog;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.LinkLabel lnkWebsite;
		private System.Windows.Forms.LinkLabel lnkSupport;
		private System.Windows.Forms.LinkLabel lnkDonation;
		private System.Windows.Forms.Label lblDescription;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public About()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			lblDescription.Text = "Exports your Internet Explorer bookmarks to a file, in the order " +
				"you see them in IE.";

			lnkDonation.Text = "This program is free to use and distribute. If you like, you may show your appreciation " +
				"with a donation.";

			// A LinkLabel starts with one link that spans its whole text, so it is cleared here to
			// leave only the word below clickable.
			lnkDonation.Links.Clear();
			// The link covers 8 characters from the first "donat", which is the word "donation" at
			// the end of the text; its data "donate" is what the click handler checks.
			lnkDonation.Links.Add(lnkDonation.Text.IndexOf("donat"), 8, "donate");

			AssemblyCopyrightAttribute copyrightAttribute = (AssemblyCopyrightAttribute)(Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute)));    
			lblCopyright.Text = copyrightAttribute.Copyright;

			string version = Application.ProductVersion;
			string[] parts = version.Split(new char[] {'.'});
			lblVersion.Text = string.Format("Version {0}.{1}", parts[0], parts[1]);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Child components are released only on an explicit Dispose, not during finalization.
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(About));
			this.label1 = new System.Windows.Forms.Label();
			this.lblCopyright = new System.Windows.Forms.Label();
			this.lnkBlog = new System.Windows.Forms.LinkLabel();
			this.btnOK = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.lnkWebsite = new System.Windows.Forms.LinkLabel();
			this.lnkSupport = new System.Windows.Forms.LinkLabel();
			this.lnkDonation = new System.Windows.Forms.LinkLabel();
			this.lblDescription = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(64)), ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(48, 10);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(136, 32);
			this.label1.TabIndex = 0;
			this.label1.Text = "Favorizer";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblCopyright
			// 
			this.lblCopyright.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblCopyright.BackColor = System.Drawing.Color.Transparent;
			this.lblCopyright.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F);
			this.lblCopyright.Location = new System.Drawing.Point(104, 232);
			this.lblCopyright.Name = "lblCopyright";
			this.lblCopyright.Size = new System.Drawing.Size(224, 23);
			this.lblCopyright.TabIndex = 1;
			this.lblCopyright.Text = "Copyright";
			this.lblCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lnkBlog
			// 
			this.lnkBlog.BackColor = System.Drawing.Color.Transparent;
			this.lnkBlog.Location = new System.Drawing.Point(34, 56);
			this.lnkBlog.Name = "lnkBlog";
			this.lnkBlog.Size = new System.Drawing.Size(70, 16);
			this.lnkBlog.TabIndex = 0;
			this.lnkBlog.TabStop = true;
			this.lnkBlog.Text = "Alex Sample";
			this.lnkBlog.VisitedLinkColor = System.Drawing.Color.Blue;
			this.lnkBlog.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkBlog_LinkClicked);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOK.Location = new System.Drawing.Point(16, 232);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			// 
			// label3
			// 
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.Location = new System.Drawing.Point(16, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(24, 16);
			this.label3.TabIndex = 5;
			this.label3.Text = "By";
			// 
			// lblVersion
			// 
			this.lblVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblVersion.BackColor = System.Drawing.Color.Transparent;
			this.lblVersion.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblVersion.Location = new System.Drawing.Point(216, 17);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(120, 24);
			this.lblVersion.TabIndex = 6;
			this.lblVersion.Text = "Version";
			this.lblVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lnkWebsite
			// 
			this.lnkWebsite.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lnkWebsite.BackColor = System.Drawing.Color.Transparent;
			this.lnkWebsite.Location = new System.Drawing.Point(16, 176);
			this.lnkWebsite.Name = "lnkWebsite";
			this.lnkWebsite.Size = new System.Drawing.Size(120, 16);
			this.lnkWebsite.TabIndex = 2;
			this.lnkWebsite.TabStop = true;
			this.lnkWebsite.Text = "Website";
			this.lnkWebsite.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkWebsite_LinkClicked);
			// 
			// lnkSupport
			// 
			this.lnkSupport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lnkSupport.BackColor = System.Drawing.Color.Transparent;
			this.lnkSupport.Location = new System.Drawing.Point(16, 200);
			this.lnkSupport.Name = "lnkSupport";
			this.lnkSupport.Size = new System.Drawing.Size(120, 16);
			this.lnkSupport.TabIndex = 3;
			this.lnkSupport.TabStop = true;
			this.lnkSupport.Text = "Support";
			this.lnkSupport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkSupport_LinkClicked);
			// 
			// lnkDonation
			// 
			this.lnkDonation.BackColor = System.Drawing.Color.Transparent;
			this.lnkDonation.Location = new System.Drawing.Point(16, 128);
			this.lnkDonation.Name = "lnkDonation";
			this.lnkDonation.Size = new System.Drawing.Size(312, 40);
			this.lnkDonation.TabIndex = 1;
			this.lnkDonation.TabStop = true;
			this.lnkDonation.Text = "Donation text...";
			this.lnkDonation.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkDonation_LinkClicked);
			// 
			// lblDescription
			// 
			this.lblDescription.Location = new System.Drawing.Point(16, 88);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(312, 32);
			this.lblDescription.TabIndex = 7;
			this.lblDescription.Text = "Description";
			// 
			// About
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.ControlLight;
			this.CancelButton = this.btnOK;
			this.ClientSize = new System.Drawing.Size(346, 264);
			this.Controls.Add(this.lblDescription);
			this.Controls.Add(this.lnkDonation);
			this.Controls.Add(this.lnkSupport);
			this.Controls.Add(this.lnkWebsite);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.lnkBlog);
			this.Controls.Add(this.lblCopyright);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label3);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.Text = "About Favorizer";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.About_Paint);
			this.ResumeLayout(false);

		}
		#endregion

		private void About_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Draws the form's icon at the top left of the background on every repaint.
			if (Icon != null)
				e.Graphics.DrawIcon(Icon, 10, 10);
		}

		private void lnkBlog_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			string target = "http://www.sampleauthor.example/CodeBlog";
			// Opens the address with the system's default handler.
			Process.Start(target);
		}

		private void lnkSupport_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			string target;

			string subject = "Favorizer support";
			// The "%0D" sequences are already escaped carriage returns for the mail link, which
			// leave a blank line after the first prompt.
			string body = "Please enter a short description of the problem:%0D%0D" +
				"Please tell me what you were doing when the problem occurred:%0D";
			target = string.Format("mailto:support@sampleauthor.example?subject={0}&body={1}", subject, body);
			Process.Start(target);
		}

		private void lnkWebsite_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			string target = "http://www.sampleauthor.example/Software.aspx";
			Process.Start(target);
		}

		private void lnkDonation_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			string target;

			// Chooses the target from the link data that the constructor attached.
			if ((string)e.Link.LinkData == "donate")
			{
				target = "https://www.paypal.com/xclick/business=owner%40sampleauthor.example&item_name=Donation" +
					"&no_shipping=1&no_note=1&currency_code=USD";
			}
			else 
			{
				target = "https://www.amazon.com/exec/obidos/gc-email-order1";
			}

			Process.Start(target);
		}
	}
}
