/*
 * Reads the per-user Explorer menu-order registry tree for Favorites and parses each key's binary
 * "Order" value into a FavGroup of FavItems. Each group is stored under the key's path relative to
 * the Favorites root. LoadFavorites must run first, because GetFavGroup and GetSortOrder only read
 * the table it fills. GetSortOrder splits a favorite's relative path into folder and name and
 * returns that name's rank in the folder's group. With a diagnostic writer, parsed headers, items
 * and parse errors go to it; GetBinary gives a raw hex dump of the same values.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using Microsoft.Win32;
using System.IO.Compression;

namespace Favorizer
{
	/// <summary>
	/// Summary description for FavRegistry
	/// </summary>
	public class FavRegistry
	{
		/// <summary>
		/// Subkey of HKEY_CURRENT_USER; LoadFavorites(key) also uses its length to cut this prefix
		/// off each key's full name.
		/// </summary>
		private const string FAVORITES_ROOT = @"Software\Microsoft\Windows\CurrentVersion\Explorer\MenuOrder\Favorites";
		private StreamWriter diagnosticStream; // for diagnostic output to file
		/// <summary>
		/// Relative folder path ("" for the root, "A\B" for nested folders) to FavGroup, matched
		/// case-insensitively; a value may be null when the key has no "Order" value.
		/// </summary>
		private Hashtable registryGroups = new Hashtable(StringComparer.OrdinalIgnoreCase);

		public FavRegistry()
		{
		}
		/// <summary>
		/// With a writer set, LoadOrderForKey logs parse errors instead of rethrowing them, and
		/// headers and items are dumped as they are read.
		/// </summary>
		public FavRegistry(StreamWriter diagnosticStream)
		{
			this.diagnosticStream = diagnosticStream;
		}

		public void LoadFavorites()
		{
			RegistryKey rootFavorites = Registry.CurrentUser.OpenSubKey(FAVORITES_ROOT);
			// Cleared first so that a repeated call does not make Hashtable.Add below throw on
			// paths already present.
			this.registryGroups.Clear();

			// A user who never reordered favorites has no such key, and every item keeps 0.
			if (rootFavorites != null)
				LoadFavorites(rootFavorites);
		}

		/// <summary>
		/// Depth-first walk that records one group per key, then closes the key it was given, so
		/// each key opened by a caller or by this loop is closed once.
		/// </summary>
		private void LoadFavorites(RegistryKey key)
		{
			// key.Name is the full path, e.g. "HKEY_CURRENT_USER\...\MenuOrder\Favorites\Links"
			// leaves "\Links", trimmed below to "Links"; the root key leaves "".
			string relativePath = key.Name.Substring(key.Name.IndexOf(FAVORITES_ROOT, StringComparison.OrdinalIgnoreCase) + FAVORITES_ROOT.Length);
			if (relativePath.StartsWith(@"\")) 
				relativePath = relativePath.Substring(1);
			
			// A null group is stored too, so the folder counts as known but unordered.
			this.registryGroups.Add(relativePath, LoadOrderForKey(key));

			string[] subKeys = key.GetSubKeyNames();
			for(int i=0; i<subKeys.Length; i++) 
				LoadFavorites(key.OpenSubKey(subKeys[i]));
			key.Close();
		}

		/// <summary>
		/// Public, so it can be called on any key; returns null for a key without "Order" and
		/// otherwise a group in file order.
		/// </summary>
		public FavGroup LoadOrderForKey(RegistryKey folderKey)
		{
			int i;
			FavGroup items = new FavGroup();

            try
            {
                // A key with no "Order" value gives no group, so its folder's items keep 0. Other
                // errors are logged with a diagnostic writer, returning an empty or partial group;
                // without one they propagate.
                byte[] contents = (byte[])folderKey.GetValue("Order");
                if (contents == null)
                    return null;

                // Unicode (UTF-16) here is what makes br.ReadChar in LoadItem read two bytes per
                // character of the long name.
                BinaryReader br = new BinaryReader(new MemoryStream(contents), Encoding.Unicode);

                // Load folder index header information
                FavHeader hdr = LoadHeader(br);

                // Load individual items
                for (i = 0; i < hdr.count; i++)
                {
                    items.Add(LoadItem(br));
                }
            }
            catch (Exception e)
            {
                if (this.diagnosticStream != null)
                {
                    this.diagnosticStream.WriteLine("");
                    this.diagnosticStream.WriteLine(e.ToString());
                }
                else
                    throw;
            }
            return items;
		}

		public FavGroup GetFavGroup(string relativePath)
		{
			// Returns null both for unknown paths and for paths stored with no group.
			if (!this.registryGroups.ContainsKey(relativePath)) return null;
			return (FavGroup)this.registryGroups[relativePath];
		}

		/// <summary>
		/// Gives 0 for the root path or a folder with no group, the stored rank for a listed item,
		/// and 10000 for an item missing from an existing group, so it sorts after ordered ones.
		/// Example: "Links\Foo.url" looks up group "Links", then item "Foo.url".
		/// </summary>
		public int GetSortOrder(string relativePath)
		{
			int sortOrder = 0;
			if (relativePath == string.Empty) return 0;

			string folderPath, name;
			int lastSlash = relativePath.LastIndexOf("\\");
			if (lastSlash == -1) 
			{
				folderPath = string.Empty;
				name = relativePath;
			}
			else 
			{
				folderPath = relativePath.Substring(0, lastSlash);
				name = relativePath.Substring(lastSlash+1);
			}

			FavGroup group = GetFavGroup(folderPath);
			if (group != null) 
			{
				// FavGroup's string indexer compares against each item's long name, ignoring case.
				FavItem item = group[name];
				if (item != null) 
					sortOrder = item.rank;
				else
					sortOrder = 10000;  // very high
			}
			return sortOrder;
		}

		/// <summary>
		/// Recursive debug dump of each key's name and a hex view of its "Order" value. A key
		/// without that value shows its name alone.
		/// </summary>
		public string GetBinary(RegistryKey folderKey)
		{
			// outputs all the favorites keys for debugging purposes
			string sb = folderKey.Name;
			sb += "\r\n";

			sb += GetFileText(folderKey);
			sb += "\r\n";

			string[] subKeys = folderKey.GetSubKeyNames();
			foreach (string subKey in subKeys) 
			{
				RegistryKey key = folderKey.OpenSubKey(subKey);
				sb += GetBinary(key);
				key.Close();
			}

			return sb;
		}

		/// <summary>
		/// Hex dump of "Order": eight bytes per row as two-digit hex, an extra space after the
		/// fourth, then the same bytes as text. Example: 0x41 0x00 gives "41 00 " and "A.".
		/// </summary>
		private string GetFileText(RegistryKey key)
		{
			StringBuilder sb = new StringBuilder();

			byte[] contents = (byte[]) key.GetValue("Order");
			if (contents == null)
				return string.Empty;
			BinaryReader br = new BinaryReader(new MemoryStream(contents), Encoding.ASCII);

			int colIndex = 0;
			string str = string.Empty;
			while (br.BaseStream.Position < br.BaseStream.Length) 
			{
				byte cc = br.ReadByte();
				// Only bytes 33 to 126 print as themselves; space, control and high bytes show as
				// '.'.
				if (cc > 32 && cc <= 126)
					str += Convert.ToChar(cc).ToString();
				else
					str += '.';
				sb.AppendFormat("{0:x2} ", cc);
				if (colIndex == 3)
					sb.Append(" ");
				// Test then increment: after the eighth byte of a row (index 7) the text column is
				// appended and the row restarts.
				if (colIndex++ == 7) 
				{
					colIndex = 0;
					sb.Append(str);
					sb.Append("\r\n");
					str = string.Empty;
				}
			}
			// A short last row is padded with three spaces per missing byte (plus the middle gap)
			// so its text column lines up with full rows.
			if (colIndex > 0) 
			{
				while (colIndex <= 7) 
				{
					sb.Append("   ");
					if (colIndex == 3)
						sb.Append(" ");
					colIndex++;
				}
				sb.Append(str);
				sb.Append("\r\n");
			}
			br.Close();
			return sb.ToString();
		}

		/// <summary>
		/// Reads 20 bytes: int32, int32, int16, int32, int16, int32. The fields are assigned in
		/// read order, which differs from their declaration order; only count drives later parsing.
		/// </summary>
		private FavHeader LoadHeader(BinaryReader br)
		{
			// loads folder index header
			FavHeader header = new FavHeader();

			header.int1 = br.ReadInt32();		// unknown
			header.int3 = br.ReadInt32();		// unknown
			header.lenData = br.ReadInt16();	// data length of following items minus 6
			header.int2 = br.ReadInt32();		// unknown
			header.short4 = br.ReadInt16();		// unknown
			header.count = br.ReadInt32();		// number of count of following items
			
			if (this.diagnosticStream != null) 
				this.diagnosticStream.WriteLine(header.ToString());
			return header;
		}
		/// <summary>
		/// Item layout: six 16-bit values (the third is the rank, the fourth is discarded), one
		/// int32, three 16-bit values, a zero-terminated ASCII short name, zero padding, 20 opaque
		/// bytes, a zero-terminated UTF-16 long name, then two int32 values.
		/// </summary>
		private FavItem LoadItem(BinaryReader br)
		{
			// Loads a single item 
			FavItem item = new FavItem();
			item.int4 = br.ReadInt16();
			item.int5 = br.ReadInt16();
			item.rank = br.ReadInt16();
			br.ReadInt16();
			item.int6 = br.ReadInt16();
			item.int7 = br.ReadInt16();
			item.int8 = br.ReadInt32();
			item.int9 = br.ReadInt16();
			item.int10 = br.ReadInt16();
			item.int11 = br.ReadInt16();

			System.Text.ASCIIEncoding a = new ASCIIEncoding();
			// Reads one byte at a time; shortname starts null, so it stays null when the name is
			// empty. At the end of data ReadBytes returns an empty array and the indexing throws,
			// which LoadOrderForKey handles.
			char c = a.GetString(br.ReadBytes(1)).ToCharArray()[0];
			while (c != 0) 
			{
				item.shortname += c;
				c = a.GetString(br.ReadBytes(1)).ToCharArray()[0];
			}
			// Skips the zero padding; the first non-zero byte is already part of the 20-byte
			// block, so it goes into between[0].
			while (c == 0)
				c = a.GetString(br.ReadBytes(1)).ToCharArray()[0];
			item.between[0] = (byte)c;
			br.ReadBytes(19).CopyTo(item.between, 1);

			item.name = string.Empty;
			// The long name is read as UTF-16 units; it is the name GetSortOrder matches against
			// file names.
			c = br.ReadChar();
			while(c != 0) 
			{
				item.name += c;
				c = br.ReadChar();
			}

			item.int13 = br.ReadInt32();
			item.int14 = br.ReadInt32();
		
			if (this.diagnosticStream != null) 
				this.diagnosticStream.WriteLine(item.ToString());
			return item;
		}
	}


	/// <summary>
	/// Items of one registry folder in file order, with lookup by index or by long name.
	/// </summary>
	public class FavGroup : CollectionBase
	{
		#region Constuctors
		public FavGroup()
		{}
		#endregion

		#region Implementation Specific
		public virtual void Add(FavItem item)
		{
			List.Add(item);
		}
		#endregion

		#region Public/Protected Properties
		public virtual FavItem this[int index]
		{
			get { return (FavItem) List[index]; }
		}

		/// <summary>
		/// Linear search that lowercases both sides, returning the first match or null.
		/// </summary>
		public virtual FavItem this[string name]
		{
			get 
			{ 
				name = name.ToLower();
				for (int i=0; i<List.Count; i++)
					if (this[i].name.ToLower() == name)
						return this[i];
				return null;
			}
		}
		#endregion
	}
}
