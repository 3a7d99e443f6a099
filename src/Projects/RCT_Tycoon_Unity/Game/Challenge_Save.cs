/*
 * Captures the current challenge's id, its end time as a string and its state as an int, plus the
 * ids of finished challenges as an array.
 */
using Evrivik.RCTM.SaveManager;

public class ChallengeSaveData : SaveData<ChallengeManager, ChallengeSaveData>
{
	public override string SAVE_PATH => "Challenge.gd";
	public override bool SaveToPlayfab => true;

	public string currentChallengeId;
	public string currentChallengeEnding;
	public int currentChallengeState;
	public string[] finishedChallenge = null;

	public ChallengeSaveData() { }

	protected override ChallengeSaveData CompileSaveData(ChallengeManager challengeToSave)
	{
		this.currentChallengeId = challengeToSave.CurrentChallengeId;
		this.currentChallengeEnding = JsonUtilityX.DateTime2String(challengeToSave.CurrentChallengeEnding);
		// The state enum is stored by its integer value, so reordering that enum would change the
		// meaning of saves that already exist.
		this.currentChallengeState = (int)challengeToSave.CurrentChallengeState;
		if (challengeToSave.FinishedChallenge != null)
		{
			finishedChallenge = challengeToSave.FinishedChallenge.ToArray();
		}
		return this;
	}
}
