/*
 * Stores the mission manager's mission array, a start time string for each of the first three
 * missions, and the ids of finished missions.
 */
using Evrivik.RCTM.SaveManager;

public class MissionSaveData : SaveData<MissionManager, MissionSaveData>
{

	public override string SAVE_PATH => "Mission.gd";
	public override bool SaveToPlayfab => true;

	public MissionItem[] missions;
	public string[] startDateTime;
	public string[] finishedMission = null;

	public MissionSaveData() { }

	protected override MissionSaveData CompileSaveData(MissionManager missionToSave)
	{
		if (missionToSave.Missions != null)
		{
			missions = missionToSave.Missions;
			startDateTime = new string[3];
			for (int i = 0; i < 3; ++i)
			{
				var mission = missionToSave.Missions[i];
				// A slot whose mission or mission table is null keeps a null start time, so the
				// array has three entries but some of them may be empty.
				if (null != mission && null != mission.MissionTable)
				{
					startDateTime[i] = JsonUtilityX.DateTime2String(mission.start);
				}
			}
		}

		if (missionToSave.FinishedMission != null)
		{
			finishedMission = missionToSave.FinishedMission.ToArray();
		}

		return this;
	}
}
