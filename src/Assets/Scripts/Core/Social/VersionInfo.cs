/*
 * VersionInfo is the in-memory form of per-file versions and packet counts, while
 * VersionInfoSaveData is its JsonUtility-serializable form as parallel lists saved under
 * SAVE_PATH. CompileLoadedData turns the lists into dictionaries, and Save flattens the file names
 * and versions back into lists.
 */
using UnityEngine;
using System.Collections.Generic;
using Evrivik.RCTM.Social;

public class VersionInfo {

	public List<string> VersionInfoKey = new List<string>();
	public Dictionary<string, float> FileVersions = new Dictionary<string, float>();
	public Dictionary<string,int> FilePackets = new Dictionary<string, int>();

	public VersionInfo() {
		VersionInfoKey.Add(string.Empty + VersionInfoSaveData.SAVE_PATH);
	}

	/// <summary>
	/// Adding a name that already exists overwrites its version and packet count.
	/// </summary>
	public void Add(string filename, float version, int packets) {
		if (!FileVersions.ContainsKey(filename)) {
			FileVersions.Add(filename, 1.0f);
			FilePackets.Add(filename,1);
		}
		FileVersions[filename] = version;
		FilePackets[filename] = packets;
	}

	public void CompileLoadedData(VersionInfoSaveData versionInfoSaveData) {
		if (versionInfoSaveData != null) {
			// Reads the three lists by the same index, so they are expected to have matching
			// lengths.
			for (int i = 0; i < versionInfoSaveData.fileNames.Count; i++) {
				Add(versionInfoSaveData.fileNames[i], versionInfoSaveData.versions[i], versionInfoSaveData.packets [i]);
			}
		}
	}

	public bool ShouldBeReplaced(string filename, float version) {
		// Equal versions are not replaced, for example a local 1.5 against a server 1.5 returns
		// false.
		return !FileVersions.ContainsKey(filename) || FileVersions[filename] < version;
	}

}

public class VersionInfoSaveData {
	public List<string> fileNames = new List<string>();
	public List<float> versions = new List<float>();
	public List<int> packets = new List<int> ();

	public static string SAVE_PATH {
		get { return "VersionInfo";}
	}

	public void Load() {
		string rawData = Evrivik.RCTM.Social.GameDataManager.Load (SAVE_PATH);
		// When nothing has been saved, the default empty lists are kept.
		if (rawData.Length > 0) {
			JsonUtility.FromJsonOverwrite(rawData, this);
		}
	}

	public void Save(VersionInfo versionInfo) {
		fileNames.Clear();
		versions.Clear();

		foreach (KeyValuePair<string, float> entry in versionInfo.FileVersions) {
			fileNames.Add(entry.Key);
			versions.Add(entry.Value);
		}

		Evrivik.RCTM.Social.GameDataManager.Save(JsonUtility.ToJson(this), SAVE_PATH, false);
	}

}
