using System.Runtime.InteropServices;

/// <summary>
/// The shell's link object (CLSID_ShellLink). Windows builds only; elsewhere stubs/ShellLink.cs
/// stands in for it.
/// </summary>
[ComImport, Guid("00021401-0000-0000-C000-000000000046")]
public class ShellLink
{
}
