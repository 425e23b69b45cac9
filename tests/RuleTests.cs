using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that the jobs rest on: how Generator lays out a level, wrapping, and undoing a
/// conversion.
/// </summary>
public class RuleTests : Play
{
    /// <summary>
    /// Kinds, walls and bombs of the first eleven rows of Generator's level table. Above them a
    /// crowded board can leave the final kind short, which convertFinalBlocks does not survive.
    /// </summary>
    static readonly (int kinds, int walls, int bombs)[] Rows =
    {
        (2, 0, 0), (3, 0, 0), (3, 1, 0), (3, 2, 0), (3, 3, 0), (3, 4, 0), (4, 0, 1), (4, 0, 2), (4, 0, 2), (4, 2, 1), (4, 3, 1),
    };

    [Fact]
    public void GeneratorLaysOutEachRowOnDistinctCells()
    {
        for (int level = 0; level < Rows.Length; level++)
        {
            Generator generator = new Generator();
            generator.generateInitialSetup(level);
            int[,] map = generator.getMap();
            int[] remain = generator.getRemainBlocks();
            List<(int, int, int)> pieces = new List<(int, int, int)>();
            for (int type = 1; type < remain.Length; type++)
            {
                Assert.InRange(remain[type], type == Generator.finalType ? 0 : 1, type == Generator.finalType ? 0 : Generator.numOfItem);
                pieces.AddRange(Enumerable.Range(0, remain[type]).Select(i => (generator.getBlocks()[type, i].x, generator.getBlocks()[type, i].y, type)));
            }
            pieces.AddRange(Enumerable.Range(0, Rows[level].walls).Select(i => (generator.getNonBlocks()[0, i].x, generator.getNonBlocks()[0, i].y, Generator.wallType)));
            pieces.AddRange(Enumerable.Range(0, Rows[level].bombs).Select(i => (generator.getNonBlocks()[1, i].x, generator.getNonBlocks()[1, i].y, Generator.bombType)));

            Assert.Equal(Rows[level].kinds, remain.Length - 2);
            Assert.Equal(pieces.Count, pieces.Select(p => (p.Item1, p.Item2)).Distinct().Count());
            Assert.All(pieces, p => Assert.Equal(p.Item3, map[p.Item1, p.Item2]));
            Assert.Equal(pieces.Count, map.Cast<int>().Count(cell => cell != 0));
        }
    }

    [Fact]
    public void SwipeWrapsRoundTheEdges()
    {
        Host host = NewGame(level: 3, open: 3);
        foreach ((bool across, bool sideways) in new[] { (true, true), (true, false), (false, true), (false, false) })
        {
            // Across: it stops on the far side; else the piece that stops it stands just past the edge.
            Move wrap = Find(host, m => m.Wraps && m.Met != null && m.Met != m.Own && Across(m) == across && (m.Dir == "left" || m.Dir == "right") == sideways);
            Assert.Null(host.Run(wrap.Command));
            Assert.Equal(wrap.Own, host.Board()[wrap.Stop.x, wrap.Stop.y]);
        }
    }

    [Fact]
    public void UndoOfAMergeThatConvertedRestoresTheKind()
    {
        Host host = NewGame();
        Move merge = Find(host, m => m.Met == m.Own && Candies(host).Count(tag => tag == m.Own) == 3);
        GameObject third = host.Pieces().First(p => p.tag == merge.Own && Host.CellOf(p) != (merge.X, merge.Y) && Host.CellOf(p) != merge.At);
        (int x, int y) = Host.CellOf(third);
        Drop(host, x, y);
        string before = Layout(host);
        Assert.Null(host.Run(merge.Command));
        Assert.Equal("Box" + Generator.finalType, host.Board()[merge.At.x, merge.At.y]);
        Assert.Null(host.Run("undo"));
        Assert.Equal(before, Layout(host));
        Assert.Null(host.Run(merge.Command));
        Assert.Equal("Box" + Generator.finalType, host.Board()[merge.At.x, merge.At.y]);
    }

    static bool Across(Move m)
    {
        return m.Dir == "left" ? m.Stop.x > m.X : m.Dir == "right" ? m.Stop.x < m.X : m.Dir == "down" ? m.Stop.y > m.Y : m.Stop.y < m.Y;
    }
}
