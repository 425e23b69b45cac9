/*
 * Holds one undoable move: the old and new positions, a tag, and flags saying whether it was done,
 * merged, a bomb or a conversion, with convertPos for the conversion.
 */
using UnityEngine;
using UnityEngine.UI;

public class UndoAction {
	public Vector2 oldPos;
	public Vector2 newPos;
	public Vector2 convertPos;
	public string Tag;
	public bool isDone;
	public bool isMerged;
	public bool isBomb;
	public bool isConverted;

	public UndoAction () {
		isDone = false;
	}

	public UndoAction(float oldX, float oldY, float newX, float newY, string tag, bool isDone, bool isMerged, bool isBomb, bool isConverted, Vector2 convertPos) {
		oldPos = new Vector2(oldX, oldY);
		newPos = new Vector2 (newX, newY);
		Tag = tag;
		this.isDone = isDone;
		this.isMerged = isMerged;
		this.isBomb = isBomb;
		this.isConverted = isConverted;
		this.convertPos = convertPos;
	}

	/// <summary>
	/// This short form leaves isConverted false and convertPos at Vector2.zero, their field
	/// defaults.
	/// </summary>
	public UndoAction(float oldX, float oldY, float newX, float newY, string tag, bool isDone, bool isMerged) {
		oldPos = new Vector2(oldX, oldY);
		newPos = new Vector2 (newX, newY);
		Tag = tag;
		this.isDone = isDone;
		this.isMerged = isMerged;
		this.isBomb = false;
	}
}
