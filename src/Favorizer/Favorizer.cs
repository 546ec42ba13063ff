/*
 * Builds the favorites tree for Form1 and renders it through a Template. RunProcess runs these
 * steps in order: read the Favorites folder path from the registry, load the tree from disk, load
 * the registry order and copy ranks into SortOrder, write the two generic icons, and assign icons
 * to every item, optionally downloading site favicons into the target folder. It then sorts every
 * folder, publishes the root and notifies the form through Invoke. Icon work polls a stop event
 * and acknowledges it through a second event. WriteFile later turns the finished tree into a file;
 * two debug methods dump the raw registry data.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using Microsoft.Win32;

namespace Favorizer
{
	public class Favorizer
	{
        #region Private Constants
        private const string GENERIC_LINK_NAME = "GenericLinkIcon.png";
        private const string GENERIC_FOLDER_NAME = "GenericFolderIcon.png";
        #endregion

        #region Private Members
        /// <summary>
        /// Polled by CheckCancelled; a set stop event ends the icon pass, and _EventStopped is set
        /// in reply.
        /// </summary>
        private ManualResetEvent _EventStop;
        private ManualResetEvent _EventStopped;
        public Form1 _form = null;
        private FavoriteFolder _root = null;
        bool _getIcons = false;
        string _targetFolder;
        /// <summary>
        /// Progress denominator: total links in the tree, counted once before the icon pass.
        /// </summary>
        int _linkCount = 0;
        /// <summary>
        /// Incremented for every link visited, downloaded or not, so progress reaches 100 at the
        /// last link.
        /// </summary>
        int _downloadedCount = 0;
        /// <summary>
        /// Favicon URL to the icon file name chosen for it, so links on the same host share one
        /// download attempt within a run.
        /// </summary>
        private System.Collections.Hashtable _iconFiles = null;
		#endregion

		#region Public Members
		public FavoriteFolder RootFolder
		{
			get { return _root; }
		}
		#endregion

		#region Public Methods
		public Favorizer(Form1 form, bool getIcons, string targetFolder, ManualResetEvent eventStop, ManualResetEvent eventStopped)
		{
            _form = form;
            _getIcons = getIcons;
            _targetFolder = targetFolder;
            _EventStop = eventStop;
            _EventStopped = eventStopped;
		}

		public void RunProcess()
		{
            string path;

			// get link files
            RegistryKey Reg = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders");
            path = (string)Reg.GetValue("Favorites");
            Reg.Close();

            // The root folder is named with the full directory path; its RelativePath is "",
            // matching the registry root group.
            var favFolder = new FavoriteFolder(path);
            LoadItems(favFolder);

			// get access to the binary/registry info
			FavRegistry favRegistry = new FavRegistry();
			// Created without a diagnostic writer, so a parse error in any "Order" value is
			// rethrown out of RunProcess.
			favRegistry.LoadFavorites();

            // set the sort order values for each item based on the registry
            SetOrderValues(favFolder, favRegistry);

            // setup download folder
            _linkCount = favFolder.GetLinkCount();
            _downloadedCount = 0;
            _iconFiles = new System.Collections.Hashtable();
            WriteDefaultIcons();
            // On cancellation the method returns without setting _root or calling the finished
            // delegate; CheckCancelled has already set _EventStopped.
            if (!this.GetIcons(favFolder, _getIcons))
                return;

            // sort biggest groups
            SortItems(favFolder);

            _root = favFolder;
            // _root is set before the call so that the form's finished handler can read
            // RootFolder.
            _form.Invoke(_form._DelegateThreadFinished);
		}

        private bool CheckCancelled()
        {
            // A zero timeout only tests the event; every test made after a stop sets _EventStopped
            // again.
            if (_EventStop.WaitOne(0, true)) // wait none
            {
                // set the event that we acknowldeged the signal
                _EventStopped.Set();
                return true;
            }
            return false;
        }
		
        /// <summary>
        /// The rendered tree replaces the template's "folder" section; the writer is closed even
        /// when rendering throws.
        /// </summary>
        public void WriteFile(string outputFile, Template template, FavoriteFolder root)
		{
			TextWriter tw = new StreamWriter(outputFile);
			try
			{
				tw.Write(Template.ReplaceTemplateSection("folder", template.ToString(), OutputItems(root, template)));
			}
			finally
			{
				tw.Close();
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Renders one folder: a header in either the "rootheader" or the "folderheader" slot (the
		/// other is emptied), then the folder's children. Subfolders recurse and links fill
		/// TemplateItem; both go into "subfolder" in list order.
		/// </summary>
		private string OutputItems(FavoriteFolder folder, Template template)
		{
			string sb = template.TemplateFolder;

            string str;
			// Only the root, and only when the template has a root header, takes this branch;
			// otherwise the root also uses the folder header.
			if (folder.Parent == null && template.TemplateRootHeader != null) 
			{
				str = template.TemplateRootHeader;
				// Names and URLs are HTML-encoded; UniqueID gives each folder an id such as
				// "Root_0_2".
				str = Template.ReplaceTemplateSection("foldername", str, WebUtility.HtmlEncode(folder.Name));
				str = Template.ReplaceTemplateSection("uniqueid", str, folder.UniqueID);
				sb = Template.ReplaceTemplateSection("rootheader", sb, str);
				sb = Template.ReplaceTemplateSection("folderheader", sb, "");
			}
			else 
			{
				str = template.TemplateFolderHeader;
				str = Template.ReplaceTemplateSection("foldername", str, WebUtility.HtmlEncode(folder.Name));
				str = Template.ReplaceTemplateSection("uniqueid", str, folder.UniqueID);
				sb = Template.ReplaceTemplateSection("rootheader", sb, "");
				sb = Template.ReplaceTemplateSection("folderheader", sb, str);
			}

            var subCollSb = new System.Text.StringBuilder();
			if (folder.Items != null) 
			{
				foreach(FavoriteItem v in folder.Items)
				{
					if (v is FavoriteFolder) 
						subCollSb.Append(OutputItems((FavoriteFolder)v, template));
					else 
					{
                        var link = (FavoriteLink)v;
                        str = template.TemplateItem;
                        str = Template.ReplaceTemplateSection("linkurl", str, WebUtility.HtmlEncode(link.Url));
                        str = Template.ReplaceTemplateSection("linkname", str, WebUtility.HtmlEncode(v.DisplayName));
                        str = Template.ReplaceTemplateSection("iconurl", str, WebUtility.HtmlEncode(link.iconFile));
                        subCollSb.Append(str);
					}
				}
			}
			sb = Template.ReplaceTemplateSection("subfolder", sb, subCollSb.ToString());
			// The raw "item" section is removed, since filled items are already inside
			// "subfolder".
			sb = Template.ReplaceTemplateSection("item", sb, "");
			return sb;
		}

        #region Processing	
        /// <summary>
        /// Subdirectories are added before files, so until sorting each folder lists its folders
        /// ahead of its links. Only .lnk and .url files become links; other files are ignored.
        /// </summary>
        private void LoadItems(FavoriteFolder favFolder)
        {
            FavoriteFolder subFav;
            string ext;
            string filepath;
            string linkFileName;

            // get subdirs
            var subDirs = Directory.GetDirectories(favFolder.Path);
            foreach (var subdir in subDirs)
            {
                // The folder's name is the last path component of the directory.
                subFav = new FavoriteFolder(subdir.Substring(subdir.LastIndexOf(Path.DirectorySeparatorChar) + 1));
            	favFolder.AddItem(subFav);
                LoadItems(subFav);
            }

            // get link files
            var linkFiles = Directory.GetFiles(favFolder.Path);
            foreach (var strFile in linkFiles)
            {
                ext = Path.GetExtension(strFile).ToLower();
                linkFileName = Path.GetFileName(strFile);

                if (ext == ".lnk")
                {
                    ShellShortcut link = new ShellShortcut(strFile);
                    filepath = link.Path.Replace(":", "|");
                    filepath = filepath.Replace("\\", "/");
                    filepath = "file:///" + filepath; 

                    // add site
                    var site = new FavoriteLink(linkFileName, filepath);
                    favFolder.AddItem(site);

                    link.Dispose();
                }
                else if (ext == ".url")
                {        
                    // load file
                    var file = new StreamReader(strFile);
                    var shortcut = file.ReadToEnd();
                    file.Close();
 
                    // get url and add
                    filepath = GetShortcutValue(shortcut, "URL");

                    var site = new FavoriteLink(linkFileName, filepath);
                    favFolder.AddItem(site);
                }
            }
        }

        private string GetShortcutValue(string filetext, string key)
        {
            var value = string.Empty;
            // Multiline lets ^ match at any line start; ".*" stops at "\n" but keeps a trailing
            // "\r", which is removed below.
            var r = new Regex(string.Format(@"^{0}=(.*)",key), RegexOptions.IgnoreCase|RegexOptions.Multiline);
            Match m = r.Match(filetext);
            // A failed match has a group 1 with no captures, so value stays empty.
            if (m != null)
                if (m.Groups != null) 
                    if (m.Groups.Count > 1) 
                        if (m.Groups[1].Captures.Count > 0) 
                        {
                            value = m.Groups[1].Captures[0].Value;
                            value = value.Replace("\r", "");
                        }
            return value;
        }

        /// <summary>
        /// Needs reg.LoadFavorites to have run; every item at every depth gets a rank (see
        /// GetSortOrder for 0 and 10000).
        /// </summary>
        private void SetOrderValues(FavoriteFolder favFolder, FavRegistry reg)
        {
            foreach(FavoriteItem fav in favFolder.Items) 
            {
                fav.SortOrder = reg.GetSortOrder(fav.RelativePath);
                if (fav is FavoriteFolder)
                    SetOrderValues((FavoriteFolder)fav, reg);
            }
        }
		#endregion
		
		#region Sorting
		private void SortItems(FavoriteFolder favFolder)
		{
            // ArrayList.Sort is not stable, so items with the same SortOrder, such as all zeros
            // when no registry order exists, keep no guaranteed order.
            favFolder.Items.Sort();
            foreach (FavoriteItem fav in favFolder.Items)
                if (fav is FavoriteFolder)
                    SortItems((FavoriteFolder)fav);
		}
		#endregion

		#region Icons
		/// <summary>
		/// Every link first gets the generic link icon. Http(s) links may get a favicon when
		/// download is true. File links pointing to an existing directory get the folder icon, and
		/// folders get it too before recursion. Returns false on cancellation, and callers stop at
		/// once.
		/// </summary>
		private bool GetIcons(FavoriteFolder favFolder, bool download)
		{
			foreach (FavoriteItem v in favFolder.Items)
			{
                if (CheckCancelled())
                    return false;

				if (v is FavoriteLink) 
				{
					_downloadedCount++;
                    v.iconFile = GENERIC_LINK_NAME;
                    var url = ((FavoriteLink)v).Url;
                    // "http" also matches "https".
                    if (url.ToLower().StartsWith("http")) 
                    {
                        if (download)
                            DownloadIcon((FavoriteLink)v);
                    }
                    else if (url.ToLower().StartsWith("file")) 
                    {
                        var path = url.Substring(8).Replace("/", "\\");
                        path = path.Replace("|", ":");
                        if (Directory.Exists(path))
                            v.iconFile = GENERIC_FOLDER_NAME;
                    }
				}
				else if (v is FavoriteFolder) 
				{
                    v.iconFile = GENERIC_FOLDER_NAME;
				    if (!this.GetIcons((FavoriteFolder)v, download))
				        return false;
				}
			}
			// A download cancelled at the last link is only seen here.
			return !CheckCancelled();
		}

		private void DownloadIcon(FavoriteLink item)
		{
			// get item root
			int slash = item.Url.IndexOf("/", 8);
			string url = item.Url;
			if (slash == -1)
				url += "/";
			else
				url = url.Substring(0, slash+1);

			// update progress
            _form.Invoke(_form._DelegateProgress, url, 100 * _downloadedCount / _linkCount);

            // create unqiue filename
            string name = url.Substring(url.IndexOf("//") + 2);
            name = name.Replace("/", "");
            name = name.Replace(".", "_") + ".ico";
            string filename = Path.Combine(_targetFolder, name);
            url += "favicon.ico";

            // A host already handled reuses its outcome, including a fall-back to the generic
            // icon.
            if (_iconFiles.ContainsKey(url)) 
            {
                item.iconFile = (string) _iconFiles[url];
                return;
            }

            // Download the icon
            WebResponse response = null;
            try
            {
                // A file left by an earlier run is reused without a request.
                if (File.Exists(filename)) 
                {
                    item.iconFile = name;
                }
                else
                {
                    // most timeout defaults are 100s, decrease to 4 seconds
                    int timeout = 4000;
                    WebRequest request = WebRequest.Create(url);
                    IAsyncResult asyncResult = request.BeginGetResponse(null, null);
                    if (!asyncResult.IsCompleted) 
                    {
                        try
                        {
                            while (!asyncResult.IsCompleted && timeout > 0)
                            {
                                asyncResult.AsyncWaitHandle.WaitOne(100, false);
                                timeout -= 100;
                                if (CheckCancelled())
                                {
                                    request.Abort();
                                    return;
                                }
                            }

                            // The timeout is thrown, the inner catch aborts the request, and the
                            // outer catch swallows the error, leaving the generic icon.
                            if (timeout <= 0) 
                                throw new WebException("Manual request timeout",
                                                       WebExceptionStatus.Timeout);
                        }
                        catch (Exception)
                        {
                            request.Abort();
                            throw;
                        }
                    }

                    response = request.EndGetResponse(asyncResult);
                    // ContentLength is -1 when the server sends none; ReadStreamData then starts
                    // with 32 KB.
                    byte[] iconData = ReadStreamData(response.GetResponseStream(), (int)response.ContentLength);

                    // store it
                    string type = response.ContentType;
                    // Text responses, such as HTML error pages, are not saved, and the item keeps
                    // the generic icon.
                    if (!type.StartsWith("text")) 
                    {
                        FileStream localStream = new FileStream(filename, FileMode.Create);
                        try
                        {
                            // save the data
                            localStream.Write(iconData, 0, iconData.Length);
                        }
                        finally
                        {
                            localStream.Close();
                        }

                        // set the name in the collection
                        item.iconFile = name;
                    }
                }
            } 
            catch (Exception)	{}
            finally
            {
                // close the response
                if (response != null)
                    response.Close();
            }

            // cache
            _iconFiles.Add(url, item.iconFile);
		}

		/// <summary>
		/// Copies the two PNG resources stored with Form1's type to the target folder, so the
		/// generic icon names used by GetIcons resolve next to the output.
		/// </summary>
		private void WriteDefaultIcons()
		{
			Bitmap bmp = new System.Drawing.Bitmap(typeof(Form1), GENERIC_LINK_NAME);
			bmp.Save(Path.Combine(this._targetFolder, GENERIC_LINK_NAME));
			bmp.Dispose();
		    bmp = new System.Drawing.Bitmap(typeof(Form1), GENERIC_FOLDER_NAME);
            bmp.Save(Path.Combine(this._targetFolder, GENERIC_FOLDER_NAME));			
            bmp.Dispose();
		}

		/// <summary>
		/// Reads a stream of unknown length into an exact-size array by doubling the buffer.
		/// Example: initial 1000, 2500-byte stream: 1000 fills, the probe byte forces a 2000
		/// buffer, that fills, the buffer grows to 4000, reading ends at 2500 and is trimmed.
		/// </summary>
		public static byte[] ReadStreamData(Stream stream, int initialLength)
		{
			// If we've been passed an unhelpful initial length, just
			// use 32K.
			if (initialLength < 1)
				initialLength = 32768;

			byte[] buffer = new byte[initialLength];
			int read = 0;

			int chunk;
			while ( (chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
			{
				read += chunk;

				// If we've reached the end of our buffer, check to see if there's
				// any more information
				if (read == buffer.Length)
				{
					// A one-byte probe tells a stream that exactly fills the buffer (returned
					// untrimmed) from one that needs more room.
					int nextByte = stream.ReadByte();

					// End of stream? If so, we're done
					if (nextByte == -1)
						return buffer;

					// Nope. Resize the buffer, put in the byte we've just
					// read, and continue
					byte[] newBuffer = new byte[buffer.Length * 2];
					Array.Copy(buffer, newBuffer, buffer.Length);
					newBuffer[read] = (byte)nextByte;
					buffer = newBuffer;
					read++;
				}
			}
			// Buffer is now too big. Shrink it.
			byte[] ret = new byte[read];
			Array.Copy(buffer, ret, read);
			return ret;
		}
        #endregion
        #endregion

        #region Debug output
        /// <summary>
        /// Writes GetBinary's hex dump of the whole Favorites order tree to the first unused
        /// numbered file; the folder must already exist for CreateText to succeed.
        /// </summary>
        public void WriteBinaryToFile()
		{
			// open favorites; a user who never reordered favorites has no such key
			string sOrderKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\MenuOrder\Favorites";
			RegistryKey regUser = Registry.CurrentUser;
			RegistryKey keyFavorites = regUser.OpenSubKey(sOrderKey);
		
			// Write
			FavRegistry fr = new FavRegistry();
            string binaryData = string.Empty;
            if (keyFavorites != null)
            {
                binaryData = fr.GetBinary(keyFavorites);
                keyFavorites.Close();
            }

            // Save to file
            int m = 0;
            // Counts up from 0 until a file name is free, so earlier dumps are kept.
            string filename = string.Format(@"C:\temp\order-{0}.txt", m);
            while (File.Exists(filename)) 
            {
                m++;
                filename = string.Format(@"C:\temp\order-{0}.txt", m);
            }

            var fi = new FileInfo(filename);
            StreamWriter sw = fi.CreateText();
            sw.Write(binaryData);
            sw.Close();
            MessageBox.Show(String.Format("Binary information output to: {0}", filename));
		}

	    /// <summary>
	    /// Uses the output file as FavRegistry's diagnostic writer, so it receives each parsed
	    /// header and item plus any parse error; errors raised outside the parser are written by
	    /// the catch below.
	    /// </summary>
	    public void WriteHexToFile()
		{
            // Load
            int n = 0;
			string filename = string.Format(@"C:\temp\orderParsed-{0}.txt", n);
            while (File.Exists(filename)) 
            {
                n++;
                filename = string.Format(@"C:\temp\orderParsed-{0}.txt", n);
            }
			FileInfo fi = new FileInfo(filename);
			StreamWriter sw = fi.CreateText();
            try 
            {
                FavRegistry fr = new FavRegistry(sw);
                fr.LoadFavorites();
            }
            catch (Exception e)
            {
                sw.WriteLine("");
                sw.WriteLine(e.ToString());
            }
            finally 
            {
                if (sw != null) sw.Close();
            }

			
			MessageBox.Show(String.Format("Hex data output to: {0}", filename));
		}
		#endregion
	}
}
