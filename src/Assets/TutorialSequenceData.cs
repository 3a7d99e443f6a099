/*
 * One row of the TutorialSequence table, keyed by sequence and step. An empty sequenceTrigger
 * makes the step follow the previous one, and triggerLevel 0 drops the player level requirement.
 */
using System;

[Serializable]
public class TutorialSequenceData {

	public string sequenceTrigger;
	public int triggerLevel;
	public int sequence;
	public int step;

	public bool canSkip;

	public float panelAnchorHorizontal;
	public float panelAnchorVertical;
	public float panelPivotHorizontal;
	public float panelPivotVertical;
	public float panelPositionHorizontal;
	public float panelPositionVertical;
	public float panelWidth;
	public bool flip;

	public bool fullBlockPanel;
	public bool partialBlockPanel;
	public bool grayedBlockPanel;

	public bool marker;
	public string pointOfInterest = string.Empty;
	public string markerAngle = string.Empty;

	public string[] text;

	public string triggerId = string.Empty;

	public string logOnStart = string.Empty;
	public string logOnComplete = string.Empty;
}
