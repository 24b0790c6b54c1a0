/*
 * Copies an embedded resource of the running assembly to a file on disk, and skips the copy when
 * the target file already exists.
 */
using System.IO;
using System.Reflection;

namespace InsMan.Cmn
{
	public static class ResourceExtractor
	{
		/// <summary>
		/// リソースをファイルにして取り出す
		/// </summary>
		/// <param name="resourceName"></param>
		/// <param name="filename"></param>
		public static void ExtractResourceToFile(string resourceName, string filename)
		{
			if (!System.IO.File.Exists(filename))
			{
				using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
				using (FileStream fs = new FileStream(filename, System.IO.FileMode.Create))
				{
					// The buffer is sized to the whole resource, so the file is written in a
					// single Write call.
					byte[] b = new byte[s.Length];

					s.Read(b, 0, b.Length);
					fs.Write(b, 0, b.Length);
				}

			}
		}
    }
}
