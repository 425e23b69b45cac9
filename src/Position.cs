using UnityEngine;
/// <summary>
/// A mutable grid cell; the second constructor argument is y.
/// </summary>
public class Position {
	public int x;
	public int y;

	public Position(int x1, int x2) {
		x = x1;
		y = x2;
	}
}
