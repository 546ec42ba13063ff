/*
 * Debug text for any subclass built by reflection: the runtime type name, then one "name: value"
 * line per public instance field. Byte arrays print as hex bytes, ArrayList fields as each
 * element's ToString on its own line, and null as "[null]". An exception stops the listing and
 * appends its message.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Text;

public class WritableObject
{
	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		sb.Capacity = 5000;

		try 
		{
			sb.Append(GetType().ToString());
			sb.Append("\r\n");
			MemberInfo[] mi = GetType().FindMembers(MemberTypes.Field, BindingFlags.Instance | BindingFlags.Public, null, null);
		
			// get longest field name for padding
			int padding = 0;
			foreach (MemberInfo m in mi) 
				if (m.Name.Length > padding) padding = m.Name.Length;
		
			foreach(MemberInfo m in mi) 
			{
				sb.Append(m.Name);
				sb.Append(new String(' ', padding - m.Name.Length));
				sb.Append(": ");

				// The check is by type name alone; any other collection falls to the plain
				// ToString branch.
				if (((FieldInfo)m).FieldType.Name == "ArrayList") 
				{
					ArrayList arr = (ArrayList)GetType().InvokeMember(m.Name, BindingFlags.GetField, null, this, null);
					if (arr != null) 
					{
						foreach (object o in arr) 
						{
							sb.Append("\r\n");
							sb.Append(o == null ? "[null]" : o.ToString());
						}
					}
				}
				else 
				{
					object o = GetType().InvokeMember(m.Name, BindingFlags.GetField, null, this, null);
					if (o == null) 
						sb.Append("[null]");
					else if (o is byte[])
					{
						// byte array
						byte[] bytes = (byte[])o;
						for (int i=0; i<bytes.Length; i++)
							sb.AppendFormat("{0:x2} ", bytes[i]);
					}
					else
						sb.Append(o.ToString());
				}
				sb.Append("\r\n");
			}
		}
		catch (Exception e) 
		{
			sb.Append("Error writing to string: " + e.Message);
		}

		return sb.ToString();
	}
}
