using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in, the console and the save folder are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game as the example does, with a save folder of each test's own; reads layouts off the
/// scene and works out what a swipe must do from the rules.
/// </summary>
public abstract class Play
{
    static readonly Dictionary<string, (int x, int y)> Directions = new Dictionary<string, (int, int)>
    {
        { "up", (0, 1) }, { "down", (0, -1) }, { "left", (-1, 0) }, { "right", (1, 0) },
    };

    protected readonly string folder = Directory.CreateTempSubdirectory().FullName;
    readonly StringWriter console = new StringWriter();

    protected Play()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
        Console.SetOut(console);
    }

    /// <summary>
    /// What the stand-ins wrote since the test began: sounds, popups, ads.
    /// </summary>
    protected string Output => console.ToString();

    /// <summary>
    /// A new game of level, after opening levels up to open through the saved progress.
    /// </summary>
    protected static Host NewGame(int level = 1, int open = 1)
    {
        GameStateController state = new GameStateController();
        for (int i = 1; i < open; i++)
        {
            state.AddLevel();
        }
        Host host = new Host();
        Assert.Null(host.Run("level " + level));
        Assert.Null(host.Run("new"));
        return host;
    }

    /// <summary>
    /// A swipe of the candy on (X, Y), the first piece that it meets along the line, wrapping (null:
    /// none, and it comes back), that piece's cell, the cell before it, and whether it crosses an edge
    /// first.
    /// </summary>
    protected record Move(int X, int Y, string Dir, string Own, string Met, (int x, int y) At, (int x, int y) Stop, bool Wraps)
    {
        public string Command => "swipe " + X + " " + Y + " " + Dir;
    }

    /// <summary>
    /// The first move that want accepts, making new games until there is one.
    /// </summary>
    protected static Move Find(Host host, Func<Move, bool> want)
    {
        for (int game = 0; game < 200; game++)
        {
            Move move = Moves(host.Board()).FirstOrDefault(want);
            if (move != null)
            {
                return move;
            }
            Assert.Null(host.Run("new"));
        }
        throw new Xunit.Sdk.XunitException("no such move in 200 games");
    }

    protected static IEnumerable<Move> Moves(string[,] board)
    {
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                if (board[x, y] == null || !board[x, y].StartsWith("Box"))
                {
                    continue;
                }
                foreach (KeyValuePair<string, (int x, int y)> dir in Directions)
                {
                    (int x, int y) cell = (x, y);
                    bool wraps = false;
                    while (true)
                    {
                        (int x, int y) next = (cell.x + dir.Value.x, cell.y + dir.Value.y);
                        wraps |= next.x < 0 || next.x > 7 || next.y < 0 || next.y > 11;
                        next = ((next.x + 8) % 8, (next.y + 12) % 12);
                        if (next == (x, y))
                        {
                            yield return new Move(x, y, dir.Key, board[x, y], null, (x, y), (x, y), wraps);
                            break;
                        }
                        if (board[next.x, next.y] != null)
                        {
                            yield return new Move(x, y, dir.Key, board[x, y], board[next.x, next.y], next, cell, wraps);
                            break;
                        }
                        cell = next;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each piece's cell, tag and picture.
    /// </summary>
    protected static string Layout(Host host)
    {
        return string.Join(" ", host.Pieces().Select(p => Host.CellOf(p) + p.tag + ":" + p.GetComponent<SpriteRenderer>().sprite.name).OrderBy(s => s));
    }

    protected static string[] Candies(Host host) => host.Pieces().Where(p => p.tag.StartsWith("Box")).Select(p => p.tag).ToArray();

    /// <summary>
    /// Drops a bomb on a cell through the power-up: Bomb, Proceed, a tap.
    /// </summary>
    protected static void Drop(Host host, int x, int y)
    {
        Assert.Null(host.Run("bomb"));
        Assert.Null(host.Run("press Proceed"));
        Assert.Null(host.Run("tap " + x + " " + y));
    }
}
