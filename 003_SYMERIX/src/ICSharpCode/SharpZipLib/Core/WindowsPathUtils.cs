/*
 * Strips a drive prefix or a UNC server-and-share root from a path and returns the rest; null,
 * empty and single-leading-slash paths come back unchanged.
 */
namespace ICSharpCode.SharpZipLib.Core {
  public abstract class WindowsPathUtils {

    internal WindowsPathUtils() {}

    public static string DropPathRoot(string path) {
	   string result = path;
	   if (path != null && path.Length > 0)
	   {
		  if (path[0] == '\\' || path[0] == '/')
		  {
			 // UNC
			 if (path.Length > 1 && (path[1] == '\\' || path[1] == '/'))
			 {
				int index = 2;
				int send = 2;

				// The loop stops at the second separator after the leading pair. For example,
				// \\srv\share\a.txt ends on the slash before a.txt, so a.txt is returned.
				while ((index < path.Length) && ((path[index] != '\\' && path[index] != '/') || (--send > 0)))
				{
				    index++;
				}

				index++;

				if (index < path.Length)
			    {
				result = path.Substring(index);
			    }
				else
				{
				   result = "";
				}
			  }
		  }
		  else if (path.Length > 1 && path[1] == ':')
		  {
			 int removeLength = 2;
			 if (path.Length > 2)
			 {
				if (path[2] == '\\' || path[2] == '/')
				{
				   removeLength = 3;
				}
			 }
			 result = result.Remove(0, removeLength);
		  }
	    }
	    return result;
    }

  }
}
