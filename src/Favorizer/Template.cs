/*
 * Holds one template's text and extracts named sections from it with a non-greedy regex. <folder>,
 * <rootheader>, <folderheader> and <item> wrap sections, while <subfolder/>, <foldername/>,
 * <linkname/>, <linkurl/>, <iconurl/> and <uniqueid/> are self-closing placeholders. The text
 * comes from a file through the filename constructor, or is set through TemplateText to one of the
 * two built-in constants. ReplaceTemplateSection swaps a paired section or a placeholder inside
 * any text given to it.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace Favorizer
{
	/// <summary>
	/// Summary description for Template.
	/// </summary>
	public class Template
	{
		/// <summary>
		/// The &lt;folder&gt; section wraps a root header, a folder header, the &lt;subfolder/&gt;
		/// slot and the &lt;item&gt; block. It has no &lt;iconurl/&gt;, so HasIcons is false for
		/// it.
		/// </summary>
		public const string IEExportTemplate = "<html>\r\n<head>\r\n<TITLE>Bookmarks</TITLE>\r\n</head>" +
			"\r\n<body>\r\n<folder>\r\n  <rootheader><h1>Bookmarks</h1></rootheader>" +
			"\r\n  <folderheader><DT><H3><foldername/></H3></folderheader>" +
			"\r\n  <DL><p>\r\n  <subfolder/>\r\n  <item><DT><A HREF=\"<linkurl/>\"><linkname/></A>" +
			"\r\n  </item>\r\n</DL><p>\r\n</folder>\r\n</body>\r\n</html>";

		/// <summary>
		/// Each folder header opens a hidden div whose id is "Folder" plus &lt;uniqueid/&gt;.
		/// toggle() shows that div and first hides the previously opened one and its ancestors up
		/// to the clicked depth. Depth is the count of '_'-separated parts, so "Folder1_2" is level
		/// 2. Items contain &lt;iconurl/&gt;, and the header image GenericFolderIcon.png is a path
		/// relative to the output file.
		/// </summary>
		public const string CollapsingFolderTemplate = "<html>\r\n<head>" +
			"\r\n<script>\r\nvar lastOpened = null;" +
			"\r\nfunction toggle(elementName) {" +
			"\r\n\tvar obj = null;" +
			"\r\n\tvar parent = null;" +
			"\r\n\tvar i;" +
			"\r\n" +
			"\r\n\tif (lastOpened != null && lastOpened != elementName) {" +
			"\r\n\t\t// close open element and parents to level of click" +
			"\r\n\t\tparent = lastOpened;" +
			"\r\n\t\twhile (level(parent) >= level(elementName) && parent != elementName) {" +
			"\r\n\t\t\tobj = document.all[parent];" +
			"\r\n\t\t\tobj.style.display = 'none';" +
			"\r\n\t\t\tparent = parent.substring(0, parent.lastIndexOf('_'));" +
			"\r\n\t\t}" +
			"\r\n\t}" +
			"\r\n" +
			"\r\n\tobj = document.all[elementName];" +
			"\r\n\tif (obj.style.display == 'none') {" +
			"\r\n\t\tobj.style.display = ''; " +
			"\r\n\t\tlastOpened = elementName;" +
			"\r\n\t}" +
			"\r\n\telse {" +
			"\r\n\t\tobj.style.display = 'none';" +
			"\r\n\t}" +
			"\r\n}" +
			"\r\nfunction level(elementName) {" +
			"\r\n\treturn elementName.split('_').length;" +
			"\r\n}" +
			"\r\n</script>" +
			"\r\n<style>" +
			"\r\nh3\r\n{\r\n\tfont-family: arial, sans-serif;\r\n\tfont-size: 11pt;" +
			"\r\n\tmargin-bottom: 2px;\r\n\tmargin-top: 2px;\r\n\tcursor: hand;\r\n}" +
			"\r\np\r\n{\r\n\tfont-size: 10pt;\r\n\theight: 18px;\r\n\tmargin: 0px;\r\n}" +
			"\r\na\r\n{\r\n\ttext-decoration: none;\r\n}" +
			"\r\nbody\r\n{\r\n\tfont-family: arial, sans-serif;" +
			"\r\n\tbackground-color: #eeeeee;\r\n\tpadding: 20px;\r\n}" +
			"\r\nimg\r\n{\r\n\tvertical-align: bottom;\r\n}" +
			"\r\ndiv.folder\r\n{\r\n\tmargin-left: 30px;\r\n}" +
			"\r\n</style>\r\n</head>" +
			"\r\n<body>\r\n<folder>\r\n  <rootheader><h1>My Bookmarks</h1><div class=\"folder\"></rootheader>" +
			"\r\n  <folderheader><H3 onClick=\"toggle('Folder<uniqueid/>')\">" +
			"<img src=\"GenericFolderIcon.png\" width=16 height=16>&nbsp;<foldername/></H3>" +
			"\r\n    <div class=\"folder\" id=\"Folder<uniqueid/>\" style=\"display:none;\"></folderheader>" +
			"\r\n  <subfolder/>\r\n  <item><p><A HREF=\"<linkurl/>\"><img width=16 height=16 border=0 src=\"<iconurl/>\">" +
			"&nbsp;<linkname/></A></p></item>\r\n</div>\r\n</folder>\r\n</body></html>";
		
		/// <summary>
		/// Holds the whole template text. It stays null until LoadTemplate or TemplateText sets it.
		/// </summary>
		private string template;

		public Template(string filename)
		{
			LoadTemplate(filename);
		}

		public Template()
		{
		}

		public string TemplateText
		{
			get { return this.template; }
			set { this.template = value; }
		}

		public string TemplateRootHeader
		{
			get { return GetTemplateSection("rootheader"); }
		}

		public string TemplateFolder
		{
			get { return GetTemplateSection("folder"); }
		}

		public string TemplateFolderHeader
		{
			get { return GetTemplateSection("folderheader"); }
		}

		public string TemplateItem
		{
			get { return GetTemplateSection("item"); }
		}

		private void LoadTemplate(string filename)
		{
			// The whole file is read once here, so later edits to it are not seen by this
			// instance.
			StreamReader reader = new StreamReader(filename);
			template = reader.ReadToEnd();
			reader.Close();
		}

		public string GetTemplateSection(string tagname)
		{
			// Because (.*?) is non-greedy and Singleline lets '.' cross line breaks, the capture
			// runs to the nearest closing tag. For example, "<item>a</item><item>b</item>" gives
			// "a".
			Regex regex =  new Regex(string.Format("<{0}>(.*?)</{0}>", tagname), 
				RegexOptions.Singleline | RegexOptions.Multiline);
			Match m = regex.Match(template);

			// Returns null when the tag pair is absent, for example for a custom template without
			// <rootheader>.
			if (m != null && m.Groups != null && m.Groups.Count > 1 && m.Groups[1].Captures.Count > 0)
				return m.Groups[1].Captures[0].Value;
			else
				return null;
		}

		public bool HasIcons
		{
			get
			{
				// The text is lowercased before the search, so "<IconUrl/>" also counts.
				if (template.ToLower().IndexOf("<iconurl/>") != -1)
					return true;
				else
					return false;
			}
		}

		public static string ReplaceTemplateSection(string tagname, string parent, string child)
		{
			// The pattern matches either a whole <tag>...</tag> section or a self-closing <tag/>,
			// and every match is replaced. Because child is a Regex.Replace replacement string,
			// "$"-sequences in it are treated as substitutions.
			Regex regex = new Regex(string.Format("<{0}>.*?</{0}>|<{0}/>", tagname),
				RegexOptions.Singleline| RegexOptions.Multiline);
			return regex.Replace(parent, child);
		}

		/// <summary>
		/// Returns the raw template text, or null when no text was ever set.
		/// </summary>
		public override string ToString()
		{
			return template;
		}
	}
}
