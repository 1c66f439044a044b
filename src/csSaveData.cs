/*
 * A serializable snapshot of a saved game: step, substep, inventory, world flags, music, image,
 * diary pages and each puzzle's float save list.
 */
using UnityEngine;
using System;

[System.Serializable]
public class csSaveData
{
	public String strDate = "";
	public String strCurGameStep = "";
	public int iCurSubstep = 0;
	public string[][] arrItemNames;
    public bool bHasSkippedPuzzle = false;
	public string[] arrStrWorldPresence;
    public string[] listObserver;
    public int iMusicIDX = -1;
    public byte[] arrImg;
    public int[] arrDiaryPages;
    public float[][] arrPuzzleSaves;
}
