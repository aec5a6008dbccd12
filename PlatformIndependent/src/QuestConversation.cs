/*
 * Serializable conversation data: a step count with per-step actions, character numbers and texts.
 */
using UnityEngine;

[System.Serializable]
public class QuestConversation
{
	public int NumSteps;
	public string[] StepActions;
	public int[] StepCharacters;
	public string[] StepTexts;
}
