// Stand-in for Internet Explorer's saved favorites: writes a sample Favorites folder, points the
// registry value User Shell Folders\Favorites at it, and saves each folder's order under
// MenuOrder\Favorites in the binary "Order" layout that FavRegistry reads.
// Run: mono Seed.exe [favorites folder] (default: Favorites in the home folder).
using System;
using System.IO;
using System.Text;
using Microsoft.Win32;

public static class FavoritesSeed
{
	public const string ORDER_ROOT = @"Software\Microsoft\Windows\CurrentVersion\Explorer\MenuOrder\Favorites";
	public const string SHELL_FOLDERS = @"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders";

	static void Main(string[] args)
	{
		string folder = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Favorites");
		WriteSample(folder, "http://localhost:8000/", "http://localhost:8001/");
		Console.WriteLine("Favorites written to " + folder);
	}

	/// <summary>
	/// iconSite serves a favicon.ico; noIconSite has none.
	/// </summary>
	public static void WriteSample(string folder, string iconSite, string noIconSite)
	{
		Start(folder);
		WriteUrl(Path.Combine(folder, "News.url"), iconSite + "news/");
		WriteUrl(Path.Combine(folder, "Search.url"), iconSite + "search");
		WriteUrl(Path.Combine(folder, "Plain.url"), noIconSite);
		File.WriteAllText(Path.Combine(folder, "No Address.url"), "[InternetShortcut]\r\n");
		WriteUrl(Path.Combine(folder, "Work", "Wiki.url"), iconSite + "wiki/");
		WriteUrl(Path.Combine(folder, "Work", "Tracker.url"), noIconSite + "tracker/");
		WriteUrl(Path.Combine(folder, "Unsorted", "Recipes.url"), iconSite + "recipes/");
		WriteUrl(Path.Combine(folder, "Unsorted", "Music.url"), iconSite + "music/");
		WriteLnk(Path.Combine(folder, "Work folder.lnk"), Path.Combine(folder, "Work"));

		// "Unsorted" gets no saved order.
		WriteOrder("", "Search.url", "Work", "Work folder.lnk", "Plain.url", "News.url", "No Address.url");
		WriteOrder("Work", "Wiki.url", "Tracker.url");
	}

	/// <summary>
	/// Creates the folder, points the registry at it and clears every saved order, leaving the
	/// root's key, as Windows does.
	/// </summary>
	public static void Start(string folder)
	{
		Directory.CreateDirectory(folder);
		using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SHELL_FOLDERS))
			key.SetValue("Favorites", folder);
		Registry.CurrentUser.DeleteSubKeyTree(ORDER_ROOT, false);
		WriteOrder("");
	}

	public static void WriteUrl(string file, string url)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, "[InternetShortcut]\r\nURL=" + url + "\r\n");
	}

	/// <summary>
	/// Saves the order of one folder's items, given by their names on disk. relativeFolder is
	/// "" for the root or a path such as @"Work\Old".
	/// </summary>
	public static void WriteOrder(string relativeFolder, params string[] names)
	{
		MemoryStream items = new MemoryStream();
		BinaryWriter bw = new BinaryWriter(items);
		for (short rank = 0; rank < names.Length; rank++)
		{
			byte[] shortName = Encoding.ASCII.GetBytes(names[rank].ToUpper());
			byte[] longName = Encoding.Unicode.GetBytes(names[rank] + "\0");
			byte[] between = new byte[20];
			between[0] = (byte)between.Length;	// must not be zero: it ends the short name's padding
			bw.Write((short)(22 + shortName.Length + 1 + between.Length + longName.Length + 8));
			bw.Write((short)0);
			bw.Write(rank);
			bw.Write(new byte[16]);
			bw.Write(shortName);
			bw.Write((byte)0);
			bw.Write(between);
			bw.Write(longName);
			bw.Write(0);
			bw.Write(0);
		}

		MemoryStream order = new MemoryStream();
		BinaryWriter header = new BinaryWriter(order);
		header.Write(8);
		header.Write(2);
		header.Write((short)(items.Length - 6));
		header.Write(1);
		header.Write((short)0);
		header.Write(names.Length);
		header.Write(items.ToArray());

		string keyName = relativeFolder.Length == 0 ? ORDER_ROOT : ORDER_ROOT + @"\" + relativeFolder;
		using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyName))
			key.SetValue("Order", order.ToArray(), RegistryValueKind.Binary);
	}

	/// <summary>
	/// Writes a shell link to a local folder: the header, an empty LinkTargetIDList and a LinkInfo
	/// holding the LocalBasePath.
	/// </summary>
	public static void WriteLnk(string file, string target)
	{
		const int HAS_LINK_TARGET_ID_LIST = 0x1, HAS_LINK_INFO = 0x2, FILE_ATTRIBUTE_DIRECTORY = 0x10;
		byte[] volumeId = new byte[17];
		volumeId[0] = (byte)volumeId.Length;
		volumeId[12] = 0x10;	// VolumeLabelOffset, at the empty label
		byte[] localBasePath = Encoding.Default.GetBytes(target + "\0");
		int headerSize = 0x1C;

		BinaryWriter bw = new BinaryWriter(File.Create(file));
		bw.Write(0x4C);
		bw.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
		bw.Write(HAS_LINK_TARGET_ID_LIST | HAS_LINK_INFO);
		bw.Write(FILE_ATTRIBUTE_DIRECTORY);
		bw.Write(new byte[3 * 8 + 4 + 4]);	// times, file size, icon index
		bw.Write(1);						// ShowCommand: normal
		bw.Write(new byte[2 + 10]);			// hot key, reserved
		bw.Write((short)2);					// IDListSize: the terminal ID alone
		bw.Write((short)0);
		bw.Write(headerSize + volumeId.Length + localBasePath.Length + 1);
		bw.Write(headerSize);
		bw.Write(1);						// VolumeIDAndLocalBasePath
		bw.Write(headerSize);
		bw.Write(headerSize + volumeId.Length);
		bw.Write(0);						// no CommonNetworkRelativeLink
		bw.Write(headerSize + volumeId.Length + localBasePath.Length);
		bw.Write(volumeId);
		bw.Write(localBasePath);
		bw.Write((byte)0);					// empty CommonPathSuffix
		bw.Write(0);						// TerminalBlock
		bw.Close();
	}
}
