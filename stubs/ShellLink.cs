// Stand-in for the Windows shell's link object (ShellLink, behind IShellLinkW and IPersistFile),
// which needs COM and so cannot be created here. It reads the .lnk file itself: the shell link
// binary format's header, the LinkTargetIDList (skipped when present) and LinkInfo's
// LocalBasePath. Only the calls that ShellShortcut makes do anything.
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices.ComTypes;

public class ShellLink : IShellLinkW, IPersistFile
{
	private const int HEADER_SIZE = 0x4C;
	private const int HAS_LINK_TARGET_ID_LIST = 0x1;
	private const int HAS_LINK_INFO = 0x2;
	private const int VOLUME_ID_AND_LOCAL_BASE_PATH = 0x1;
	private string m_Path = string.Empty;

	public void Load(string pszFileName, int dwMode)
	{
		BinaryReader br = new BinaryReader(File.OpenRead(pszFileName));
		try
		{
			if (br.ReadInt32() != HEADER_SIZE)
				throw new FormatException("Not a shell link: " + pszFileName);
			br.BaseStream.Position = 0x14;
			int linkFlags = br.ReadInt32();
			br.BaseStream.Position = HEADER_SIZE;
			if ((linkFlags & HAS_LINK_TARGET_ID_LIST) != 0)
				br.ReadBytes(br.ReadUInt16());
			if ((linkFlags & HAS_LINK_INFO) == 0)
				return;

			long linkInfo = br.BaseStream.Position;
			br.ReadInt32();		// LinkInfoSize
			br.ReadInt32();		// LinkInfoHeaderSize
			int linkInfoFlags = br.ReadInt32();
			br.ReadInt32();		// VolumeIDOffset
			int localBasePathOffset = br.ReadInt32();
			if ((linkInfoFlags & VOLUME_ID_AND_LOCAL_BASE_PATH) == 0)
				return;

			br.BaseStream.Position = linkInfo + localBasePathOffset;
			StringBuilder sb = new StringBuilder();
			for (byte b = br.ReadByte(); b != 0; b = br.ReadByte())
				sb.Append((char)b);
			m_Path = sb.ToString();
		}
		finally
		{
			br.Close();
		}
	}

	public void GetPath(StringBuilder pszFile, int cchMaxPath, IntPtr pfd, SLGP_FLAGS fFlags)
	{
		pszFile.Append(m_Path);
	}

	public void GetClassID(out Guid pClassID) { throw new NotSupportedException(); }
	public int IsDirty() { throw new NotSupportedException(); }
	public void Save(string pszFileName, bool fRemember) { throw new NotSupportedException(); }
	public void SaveCompleted(string pszFileName) { throw new NotSupportedException(); }
	public void GetCurFile(out string ppszFileName) { throw new NotSupportedException(); }
}
