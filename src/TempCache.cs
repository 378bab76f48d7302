/*
 * Stores byte arrays as files named "<filename>.bytes" under Application.temporaryCachePath.
 * writeData and readData do the file work directly. The async variants schedule that same work
 * through Engine.sharedEngine.dispatchAfter with a zero delay, then hand the name, bytes and a
 * success flag to the completion.
 */
using UnityEngine;
using System.IO;

public class TempCache
{
	public delegate void ASYNC_COMPLETION_BLOCK(string filename, System.Byte[] bytes, bool success);

	public static bool writeData(string filename, byte[] bytes)
	{
		bool success = false;

		FileStream fs = System.IO.File.Create(string.Format("{0}/{1}.bytes", Application.temporaryCachePath, filename));
		if (null != fs)
		{
			fs.Write(bytes, 0, bytes.Length);
			fs.Close();

			success = true;
		}
		
		return success;
	}
	
	/// <summary>
	/// Returns null, not an empty array, for a file that is missing or has zero length.
	/// </summary>
	public static byte[] readData(string filename)
	{
		// A missing file (the operating system may have cleared the folder) reads as an empty one.
		string path = string.Format("{0}/{1}.bytes", Application.temporaryCachePath, filename);
		FileStream fs = System.IO.File.Exists(path) ? System.IO.File.OpenRead(path) : null;

		byte[] bytes = null;
		if (null != fs && fs.Length > 0)
		{
			bytes = new byte[fs.Length];
			fs.Read(bytes, 0, (int)fs.Length);
		}
		if (null != fs)
		{
			fs.Close();
		}
		
		return bytes;
	}

	public static void writeDataAsync(string filename, byte[] bytes, ASYNC_COMPLETION_BLOCK completion)
	{
		Engine.sharedEngine.dispatchAfter(0, delegate() {

			bool success = writeData(filename, bytes);

			if (null != completion)
			{
				completion(filename, bytes, success);
			}
		});
	}
	
	public static void readDataAsync(string filename, ASYNC_COMPLETION_BLOCK completion)
	{
		Engine.sharedEngine.dispatchAfter(0, delegate() {
			
			byte[] bytes = readData(filename);

			if (null != completion)
			{
				// Success is judged only by a non-null result, so an empty cached file is reported
				// as a failure.
				completion(filename, bytes, null != bytes);
			}
		});
	}
}
