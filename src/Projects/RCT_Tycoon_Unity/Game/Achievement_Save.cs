/*
 * Copies the achievement manager's progress entries into five parallel lists, so that index i in
 * achievementsId, value, isComplete, state and startTime always describes the same achievement.
 */
using Evrivik.RCTM.Achievements;
using Evrivik.RCTM.SaveManager;
using System.Collections.Generic;


public class AchievementSaveData : SaveData<AchievementManager, AchievementSaveData>
{
	public List<string> achievementsId = new List<string>();
	public List<float> value = new List<float>();
	public List<bool> isComplete = new List<bool>();
	public List<AchievementState> state = new List<AchievementState>();
	public List<string> startTime = new List<string>();

	public override string SAVE_PATH => "Achievements.gd";

	public override bool SaveToPlayfab => true;

	public AchievementSaveData() { }

	protected override AchievementSaveData CompileSaveData(AchievementManager achievementsToSave)
	{
		// All five lists are cleared first because this object can be compiled more than once, and
		// appending to old entries would break the shared indexing.
		this.achievementsId.Clear();
		this.value.Clear();
		this.isComplete.Clear();
		this.state.Clear();
		this.startTime.Clear();
		foreach (var item in achievementsToSave.Achievements)
		{
			var progress = item.Value;
			this.achievementsId.Add(progress.AchievementId);
			this.value.Add(progress.Value);
			this.isComplete.Add(progress.IsComplete);
			this.state.Add(progress.State);
			// A progress entry with no start time is stored as an empty string rather than
			// skipped, which keeps startTime the same length as the other lists.
			string returnTimeString = !progress.StartTime.HasValue ? string.Empty : JsonUtilityX.DateTime2String(progress.StartTime);
			this.startTime.Add(returnTimeString);
		}
		return this;
	}

}
