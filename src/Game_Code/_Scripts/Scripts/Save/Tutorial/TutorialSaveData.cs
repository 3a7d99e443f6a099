/*
 * Converts tutorial progress into arrays that JSON can store, saved as Tutorial.gd and uploaded.
 * The finished sequence list is copied when present, and the sequence-to-step pairs are split into
 * two arrays, where seq[i] and step[i] belong together.
 */
using System.Collections.Generic;
using System.Linq;
using Evrivik.RCTM.Player;
using Evrivik.RCTM.SaveManager;
using Evrivik.RCTM.Utils;

public class TutorialSaveData : SaveData<TutorialManager, TutorialSaveData>
{
    public override string SAVE_PATH
    {
        get { return  "Tutorial.gd"; }
    }

    public override bool SaveToPlayfab
    {
        get { return true; }
    }

    public int[] finishedTutorialSeq;
    public int[] seq;
    public int[] step;

    protected override TutorialSaveData CompileSaveData(TutorialManager tutorialToSave)
    {
        if (tutorialToSave.finishedTutorialSeq != null)
            finishedTutorialSeq = tutorialToSave.finishedTutorialSeq.ToArray();

        List<int> seqList = new List<int>();
        List<int> stepList = new List<int>();
        
        // Pairs are split in list order: for example, (3, 2) and (5, 1) give seq [3, 5] and step
        // [2, 1], and a reader must zip them back by index.
        for (int i = 0, max = tutorialToSave.finishedTutorialSeqStep.Count; i < max; i++)
	    {
            seqList.Add(tutorialToSave.finishedTutorialSeqStep[i].Key);
            stepList.Add(tutorialToSave.finishedTutorialSeqStep[i].Value);
	    }

        seq = seqList.ToArray();
        step = stepList.ToArray();

        return this;
    }
}
