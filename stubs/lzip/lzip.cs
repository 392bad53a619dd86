// Working replacement for the native zip plugin "lzip" (not available here): the two calls that
// RemoteCoreManager makes, done over System.IO.Compression. 1 means success, anything else failure.
using System;
using System.IO;
using System.IO.Compression;

public static class lzip
{
	// Extracts the entry named `entry` to `outPath`. With `zipPath` null the zip is read from `buffer`.
	// Returns 1 on success, -1 if the zip can't be read, -2 if there is no such entry, -3 if the
	// entry can't be written.
	public static int extract_entry(string zipPath, string entry, string outPath, byte[] buffer)
	{
		ZipArchive archive;
		try
		{
			Stream stream;
			if (zipPath == null)
			{
				if (buffer == null)
				{
					return -1;
				}
				stream = new MemoryStream(buffer, false);
			}
			else
			{
				stream = File.OpenRead(zipPath);
			}
			archive = new ZipArchive(stream, ZipArchiveMode.Read, false);
		}
		catch (Exception)
		{
			return -1;
		}

		using (archive)
		{
			ZipArchiveEntry found;
			try
			{
				found = archive.GetEntry(entry);
			}
			catch (Exception)
			{
				return -2;
			}
			if (found == null)
			{
				return -2;
			}
			try
			{
				string dir = Path.GetDirectoryName(Path.GetFullPath(outPath));
				if (!string.IsNullOrEmpty(dir))
				{
					Directory.CreateDirectory(dir);
				}
				found.ExtractToFile(outPath, true);
			}
			catch (Exception)
			{
				return -3;
			}
		}
		return 1;
	}

	// Compresses `inFile` into `zipPath` as one entry named after the file. `level` is 0 (store) to
	// 9 (smallest). With `append` the entry is added to an existing zip (replacing one of the same
	// name), otherwise the zip is created anew. Returns 1 on success, -1 if there is no `inFile`,
	// -2 if the zip can't be made.
	public static int compress_File(int level, string zipPath, string inFile, bool append)
	{
		if (string.IsNullOrEmpty(inFile) || !File.Exists(inFile))
		{
			return -1;
		}

		CompressionLevel compression;
		if (level <= 0)
		{
			compression = CompressionLevel.NoCompression;
		}
		else if (level <= 3)
		{
			compression = CompressionLevel.Fastest;
		}
		else if (level <= 8)
		{
			compression = CompressionLevel.Optimal;
		}
		else
		{
			compression = CompressionLevel.SmallestSize;
		}

		string entryName = Path.GetFileName(inFile);
		try
		{
			bool update = append && File.Exists(zipPath);
			using (FileStream stream = new FileStream(zipPath, update ? FileMode.Open : FileMode.Create, FileAccess.ReadWrite))
			using (ZipArchive archive = new ZipArchive(stream, update ? ZipArchiveMode.Update : ZipArchiveMode.Create, false))
			{
				if (update)
				{
					ZipArchiveEntry old = archive.GetEntry(entryName);
					if (old != null)
					{
						old.Delete();
					}
				}
				archive.CreateEntryFromFile(inFile, entryName, compression);
			}
		}
		catch (Exception)
		{
			return -2;
		}
		return 1;
	}
}
