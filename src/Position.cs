using UnityEngine;
/// <summary>
/// A mutable grid cell.
/// </summary>
public class Position {
	public int x;
	public int y;

	public Position(int x, int y) {
		this.x = x;
		this.y = y;
	}
}
