/*
 * Writes and reads single objects with BinaryFormatter under Application.persistentDataPath plus
 * /Settings. Save and Load build the same path from the file name, so a value must be read back
 * with the same name and type it was saved with.
 */
using Evrivik.RCTM.GeneratedEnums;
using Evrivik.RCTM.L10N;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Evrivik.RCTM.Data
{
	public class BinarySaveUtility
	{
		private const string SAVE_PATH = "/Settings";

		public static void Save<T>(string filename, T data)
		{
			try
			{
				string path = string.Format("{0}{1}/{2}", Application.persistentDataPath, "/Settings", filename);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				FileStream fileStream = File.Open(path, FileMode.OpenOrCreate);
				binaryFormatter.Serialize(fileStream, data);
				fileStream.Close();
			}
			catch
			{
				// Any failure while saving, not only a full disk, closes the game with the
				// localized storage error.
				ParkManager.currentParkManager.CloseGame(Localization.Instance.GetLocalizedString("error_not_enough_storage"), "BinarySaveUtility:Save");
			}
		}

		public static T Load<T>(string filename)
		{
			string path = string.Format("{0}{1}/{2}", Application.persistentDataPath, "/Settings", filename);
			if (!File.Exists(path))
			{
				// A missing file gives default(T), which is null for reference types; errors while
				// reading are not caught here.
				return default(T);
			}
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			FileStream fileStream = File.Open(path, FileMode.Open);
			T result = (T)binaryFormatter.Deserialize(fileStream);
			fileStream.Close();
			return result;
		}
	}
}
