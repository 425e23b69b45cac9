/*
 * Builds a puzzle for one level on an 8 by 12 grid. generateInitialSetup loads that level's row of
 * gameLevelConfig, places walls and bombs on random empty cells, and then places one final block.
 * The final type is cloned up to numOfType blocks and split into one seed per playable type. Each
 * seed is cloned up to numOfItem blocks, and random moves then shuffle the blocks. map holds 0 for
 * empty, a type number, 99 for walls or 98 for bombs, while block and numOfRemainBlock list each
 * type's cells for the getters.
 */
using UnityEngine;

public class Generator {
	/// <summary>
	/// These public statics are overwritten by each generateInitialSetup call, so readers see the
	/// values of the last level built.
	/// </summary>
	public static int numOfType = 3;
	public static int numOfItem = 3;
	private static int numOfRandomMove = 100;
	private static int widthOfMap = 8;
	private static int heightOfMap = 12;
	public static int finalType = 1;
	public static int numOfWall = 0;
	public static int wallType = 99;
	public static int numOfBomb = 0;
	public static int bombType = 98;
	System.Random rand = new System.Random();
	private static int dirUp = 1;
	private static int dirRight = 2;
	private static int dirDown = 3;
	/// <summary>
	/// Left is 0, so the directions run 0 to 3 and the code wraps them with "&gt; 3".
	/// </summary>
	private static int dirLeft = 0;
	private int[,] map;
	private int[] numOfRemainBlock;
	private Position[,] block;
	private Position[,] nonBlock;
	/// <summary>
	/// Each row is one level: type count, blocks per type, extra random moves, walls, bombs. Row 0
	/// gives two types of three blocks, with 100 moves and no walls or bombs.
	/// </summary>
	private int[,] gameLevelConfig = new int[,]
	{
		{2, 3, 100, 0, 0},
		{3, 3, 10, 0, 0},
		{3, 3, 100, 1, 0},
		{3, 3, 100, 2, 0},
		{3, 3, 100, 3, 0},
		{3, 3, 100, 4, 0},
		{4, 3, 100, 0, 1},
		{4, 3, 100, 0, 2},
		{4, 4, 100, 0, 2},
		{4, 4, 50, 2, 1},
		{4, 4, 50, 3, 1},
		{5, 4, 50, 4, 1},
		{5, 4, 50, 5, 1},
		{5, 5, 50, 4, 1},
		{5, 5, 50, 5, 1},
		{6, 5, 50, 5, 1},
		{6, 5, 50, 6, 1},
		{6, 4, 500, 4, 1},
		{6, 4, 500, 5, 1},
		{6, 5, 500, 4, 1},
		{6, 5, 500, 5, 1},
		{6, 5, 500, 4, 1},
		{7, 5, 500, 4, 1},
		{7, 5, 500, 5, 1},
		{7, 5, 500, 6, 1},
		{8, 5, 500, 4, 1},
		{8, 5, 500, 6, 1},
		{8, 5, 500, 6, 1},
		{7, 5, 800, 4, 1},
		{7, 5, 800, 5, 1},
		{7, 5, 800, 6, 1},
		{8, 5, 800, 4, 1},
		{8, 5, 800, 5, 1},
		{8, 5, 800, 6, 1},
		{7, 6, 800, 4, 1},
		{7, 6, 800, 5, 1},
		{7, 6, 800, 6, 1},
		{8, 6, 800, 5, 1},
		{8, 6, 800, 6, 1}
	};
	private int lastDir;

	public Generator() {
		
	}

	public int[,] getMap() {
		return map;
	}

	public int[] getRemainBlocks() {
		return numOfRemainBlock;
	}

	public Position[,] getBlocks() {
		return block;
	}

	public Position[,] getNonBlocks() {
		return nonBlock;
	}

	public void generateInitialSetup(int level) {
		numOfType = gameLevelConfig[level, 0];
		numOfItem = gameLevelConfig[level, 1];
		numOfRandomMove = gameLevelConfig[level, 2];
		numOfWall = gameLevelConfig[level, 3];
		numOfBomb = gameLevelConfig[level, 4];
		map = new int[widthOfMap, heightOfMap];
		// Indexes run 0..numOfType+1: type 1 is the final type and 2..numOfType+1 are the playable
		// types.
		numOfRemainBlock = new int[numOfType + 2];
		block = new Position[12, 10];
		nonBlock = new Position[2, 10];
		assignWall ();
		assignBomb ();
		assignFinalOne ();
		for (int type = 1; type <= numOfType + 1; type++) {
			cloneBlocks (type);
			if (type == finalType)
				convertFinalBlocks ();
		}
		additionalRandomMove ();
	}

	private int randomDirection() {
		int newDir = rand.Next (0, 4);
		// Same parity means the same axis (0 and 2 move along x, 1 and 3 along y), so the result
		// always turns to the other axis. With lastDir 2 and a draw of 0, newDir becomes 1; a draw
		// of 3 after lastDir 1 becomes 4 and wraps to 0.
		if (newDir % 2 == lastDir % 2)
			newDir++;
		if (newDir > 3)
			newDir = 0;
		lastDir = newDir;
		return newDir;
	}

	private void additionalRandomMove() {
		for (int i = 0; i < numOfRandomMove; i++) {
			// Draws 2..numOfType+1, the playable types; a type with no blocks is skipped.
			int type = rand.Next (0, numOfType) + 2;
			if (numOfRemainBlock [type] > 0)
				moveBlocks (type);
		}
	}

	private void convertFinalBlocks() {
		// Each final block becomes the single seed of type item+2 and keeps its cell.
		for (int item = 0; item < numOfType; item++) {
			Position p = block [finalType, item];
			int convertedType = item + 2;
			block [convertedType, 0] = p;
			block [finalType, item] = null;
			numOfRemainBlock [convertedType] = 1;
			map [p.x, p.y] = convertedType;
		}
		numOfRemainBlock [finalType] = 0;
	}

	private void moveBlocks(int type) {
		int moveItem = rand.Next (0, numOfRemainBlock [type]);
		moveBlock (type, moveItem);
	}

	private bool moveBlock(int type, int item) {
		int dir = randomDirection ();
		Position srcPos = block [type, item];
		// Tries the random direction first, then turns through the other three; returns false if
		// none of them moves the block.
		for (int i = 0; i < 4; i++) {
			if (canMove (srcPos, dir, type)) {
				// Calculate new move position end.
				Position newPos = findNewMovePosition(srcPos, dir);
				// Avoid cyclic loops.
				if (newPos.x != srcPos.x || newPos.y != srcPos.y) {
					block [type, item] = new Position (newPos.x, newPos.y);
					map [srcPos.x, srcPos.y] = 0;
					map [newPos.x, newPos.y] = type;
					return true;
				}
			}
			dir++;
			if (dir > 3)
				dir = 0;
		}
		return false;
	}

	private bool canMove(Position srcPos, int dir, int type) {
		// Looks at the neighbour on the side opposite dir, wrapping at the edges; the block may
		// move only if that cell holds a wall or a block of another type.
		Position tmpPos = new Position (srcPos.x, srcPos.y);
		if (dir == dirRight) {
			tmpPos.x--;
			if (tmpPos.x < 0)
				tmpPos.x = widthOfMap - 1;
		} else if (dir == dirDown) {
			tmpPos.y--;
			if (tmpPos.y < 0)
				tmpPos.y = heightOfMap - 1;
		} else if (dir == dirLeft) {
			tmpPos.x++;
			if (tmpPos.x >= widthOfMap)
				tmpPos.x = 0;
		} else if (dir == dirUp) {
			tmpPos.y++;
			if (tmpPos.y >= heightOfMap)
				tmpPos.y = 0;
		}
		if (map [tmpPos.x, tmpPos.y] == 0 || map [tmpPos.x, tmpPos.y] == type || map[tmpPos.x, tmpPos.y] == bombType)
			return false;
		return true;
	}

	// Generator functions.
	private void assignWall () {
		for (int i = 0; i < numOfWall; i++) {
			int x = rand.Next (0, widthOfMap);
			int y = rand.Next (0, heightOfMap);
			// Redraws until it finds an empty cell, so walls never land on earlier content.
			while (map [x, y] != 0) {
				x = rand.Next (0, widthOfMap);
				y = rand.Next (0, heightOfMap);
			}
			nonBlock [0, i] = new Position (x, y);
			map [x, y] = wallType;
		}
	}

	private void assignBomb () {
		for (int i = 0; i < numOfBomb; i++) {
			int x = rand.Next (0, widthOfMap);
			int y = rand.Next (0, heightOfMap);
			while (map [x, y] != 0) {
				x = rand.Next (0, widthOfMap);
				y = rand.Next (0, heightOfMap);
			}
			nonBlock [1, i] = new Position (x, y);
			map [x, y] = bombType;
		}
	}

	private void assignFinalOne () {
		int x = rand.Next (0, widthOfMap);
		int y = rand.Next (0, heightOfMap);
		while (map [x, y] != 0) {
			x = rand.Next (0, widthOfMap);
			y = rand.Next (0, heightOfMap);
		}
		block [finalType, 0] = new Position (x, y);
		numOfRemainBlock [finalType] = 1;
		map [x, y] = finalType;
	}

	private void cloneBlocks (int type) {
		int i = 0, num = numOfItem;
		if (type == finalType)
			num = numOfType;
		while (numOfRemainBlock[type] < num && i < 12) {
			for(int rep = 1; rep < num; rep++) {
				int srcItem = 0;
				// The first round clones from item 0. Later rounds, once there are at least two
				// blocks, draw from 1..count-1. Growth stops at num blocks or after 12 rounds,
				// whichever comes first.
				if (i > 0 && numOfRemainBlock [type] > 1) {
					srcItem = rand.Next (0, numOfRemainBlock [type] - 1) + 1;
				}
				if (cloneBlock(type, srcItem))
					break;
			}
			i++;
		}
	}

	private bool cloneBlock (int type, int item) {
		int dir = randomDirection ();
		Position srcPos = block [type, item];
		for (int i = 0; i < 4; i++) {
			// Calculate new pos finally.
			Position newPos = findNewMovePosition(srcPos, dir);
			if (newPos.x != srcPos.x || newPos.y != srcPos.y) {
				numOfRemainBlock [type]++;
				// The count is raised first, so the new block lands at index count-1 beside its
				// unchanged source block.
				block[type, numOfRemainBlock[type] - 1] = new Position(newPos.x, newPos.y);
				map[newPos.x, newPos.y] = type;
				return true;
			}
			dir++;
			if (dir > 3)
				dir = 0;
		}
		return false;
	}

	private Position findNewMovePosition (Position srcPos, int dir) {
		// Travels 2 to 5 steps, wrapping at the edges, and stops before the first occupied cell.
		// Returning the source position means no step was possible, which callers treat as
		// failure.
		int numOfMove = rand.Next (0, widthOfMap - 4) + 2;
		Position newPos = new Position (srcPos.x, srcPos.y);
		Position tmpPos = new Position (srcPos.x, srcPos.y);
		for (int i = 0; i < numOfMove; i++) {
			if (dir == dirLeft) {
				newPos.x--;
				if (newPos.x < 0)
					newPos.x = widthOfMap - 1;
			} else if (dir == dirUp) {
				newPos.y--;
				if (newPos.y < 0)
					newPos.y = heightOfMap - 1;
			} else if (dir == dirRight) {
				newPos.x++;
				if (newPos.x >= widthOfMap)
					newPos.x = 0;
			} else if (dir == dirDown) {
				newPos.y++;
				if (newPos.y >= heightOfMap)
					newPos.y = 0;
			}
			if (map[newPos.x, newPos.y] == 0) {
				tmpPos.x = newPos.x;
				tmpPos.y = newPos.y;
			}
			else {
				break;
			}
		}
		return tmpPos;
	}
}
