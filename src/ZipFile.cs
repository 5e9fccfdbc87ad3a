/*
 * Extracts a zip archive held in memory into a folder using SharpZipLib. It creates subfolders as
 * needed and copies each file in 2048-byte chunks. Any entry whose resolved path falls outside the
 * target folder is skipped by IsInsideBase.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;

public class ZipFile
{
	public static void UnZip(String filePath, byte[] data)
	{
		// A null or empty path means the current directory. The trailing separator stops a prefix
		// match on a sibling, so "/data2/x" does not pass for base "/data".
		string basePath = Path.GetFullPath(string.IsNullOrEmpty(filePath) ? "." : filePath);
		if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
			basePath += Path.DirectorySeparatorChar;

		using (ZipInputStream zipStream = new ZipInputStream(new MemoryStream(data)))
		{
			ZipEntry entry;
			while ((entry = zipStream.GetNextEntry()) != null) {
				// An entry such as "../x" resolves above the base, fails the prefix test and is
				// skipped.
				if (!IsInsideBase(basePath, Path.Combine(basePath, entry.Name)))
					continue;

				string directoryName = Path.GetDirectoryName(entry.Name);
				string fileName = Path.GetFileName(entry.Name);

				if (directoryName.Length > 0) {
					string dir = Path.Combine(basePath, directoryName);
					Directory.CreateDirectory(dir);
				}

				// Directory entries have an empty file name, so they only create the folder above.
				if (fileName != String.Empty) {
					var entryPath = Path.Combine(basePath, entry.Name);
					using (FileStream unzippedFileStream = File.Create(entryPath)) {
						int unzippedByteSize = 2048;
						byte[] unzippedBuffer = new byte[unzippedByteSize];
						while (true)
						{
							// Read returns 0 at the end of the current entry, which ends the copy
							// loop.
							unzippedByteSize = zipStream.Read(unzippedBuffer, 0, unzippedBuffer.Length);
							if (unzippedByteSize > 0)
								unzippedFileStream.Write(unzippedBuffer, 0, unzippedByteSize);
							else break;
						}
					}
				}
			}
		}
	}

	private static bool IsInsideBase(string basePath, string path)
	{
		string fullPath = Path.GetFullPath(path);
		return fullPath.StartsWith(basePath, StringComparison.Ordinal);
	}
}
