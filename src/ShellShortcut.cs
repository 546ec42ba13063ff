using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

/// <summary>
/// The shell's link interface. Only GetPath is called; it is the first method after IUnknown's.
/// </summary>
[ComImport, Guid("000214F9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IShellLinkW
{
	void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cchMaxPath, IntPtr pfd, SLGP_FLAGS fFlags);
}

/// <summary>
/// Reads the target of a .lnk file through the shell's link object.
/// </summary>
public class ShellShortcut : IDisposable
{
	private const int MAX_PATH = 260;
	private const int STGM_READ = 0;
	private IShellLinkW m_Link;

	public ShellShortcut(string linkPath)
	{
		m_Link = (IShellLinkW)new ShellLink();
		((IPersistFile)m_Link).Load(linkPath, STGM_READ);
	}

	public string Path
	{
		get
		{
			StringBuilder sb = new StringBuilder(MAX_PATH);
			m_Link.GetPath(sb, sb.Capacity, IntPtr.Zero, SLGP_FLAGS.SLGP_UNCPRIORITY);
			return sb.ToString();
		}
	}

	public void Dispose()
	{
		if (m_Link != null && Marshal.IsComObject(m_Link))
			Marshal.ReleaseComObject(m_Link);
		m_Link = null;
	}
}
