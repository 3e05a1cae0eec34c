/*
 * Holds the label of a section header row in the board list.
 */
using UnityEngine;

public class BoardHeaderItem : NorvitiaMonoBehaviour{

	public tk2dTextMesh LabelHeader;
}
