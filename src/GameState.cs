using UnityEngine;
using System;

[Serializable]
public class GameState {
    //The level that player could play at most.
    public int level;

    //The points to count the next level user needed to spend to see an AD.
    public int adPoint;

    //The points to count when next AD point should be reached to see an AD.
    public int nextShowAdPoint;

    //The number of free bomb that user could use.
    public int numOfFreeBomb;

    /// <summary>
    /// Starts with one free bomb and the ad point at 1; the level value sets how many levels are
    /// open.
    /// </summary>
    public GameState() {
        this.level = 98;
        this.adPoint = 1;
        this.numOfFreeBomb = 1;
    }

}
