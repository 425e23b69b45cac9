/*
 * Each test builds a Host, plays commands through Run or calls the board directly, and checks the
 * board grid, the canvases, the console output and the saved progress. Run returns null when it
 * accepts a command, so most steps assert null before they look at the result. Progress outlives a
 * host: a new GameStateController reads back what an earlier one saved, and the start, merge,
 * next-level and reset tests depend on that.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// One test for each job in ../shared/JOBS.md, in its order.
/// </summary>
public class JobTests : Play
{
    [Fact]
    public void StartLoadsProgressOntoTheHomeScreen()
    {
        // The constructor builds the scene and runs one step, so Start has already run and the
        // home screen shows; the dropdown is zero-based, so value 0 is level 1.
        Host fresh = new Host();
        Assert.Equal(0, fresh.board.levelDropDown.value);
        Assert.True(fresh.board.homeCanvas.enabled);
        Assert.False(fresh.board.gameCanvas.enabled);

        new GameStateController().AddLevel();
        // Once AddLevel has saved level 2, a new host opens with the dropdown at value 1, the same
        // level - 1 mapping that Run's "level" case uses.
        Assert.Equal(1, new Host().board.levelDropDown.value);
    }

    [Fact]
    public void NewGameLaysOutTheChosenLevel()
    {
        Host host = NewGame(level: 10, open: 10);
        Assert.True(host.board.gameCanvas.enabled);
        Assert.Equal("Level 10", host.board.levelText.text);
        string[,] board = host.Board();
        string[] pieces = board.Cast<string>().Where(tag => tag != null).ToArray();
        Assert.Equal(4, pieces.Where(tag => tag.StartsWith("Box")).Distinct().Count());
        Assert.Equal(2, pieces.Count(tag => tag == "Wall"));
        Assert.Equal(1, pieces.Count(tag => tag == "Bomb"));
        // Board keeps one tag per cell, so matching the piece count shows that no two pieces share
        // a cell.
        Assert.Equal(host.Pieces().Count(), pieces.Length);
        Assert.All(host.Pieces().Where(p => p.tag.StartsWith("Box")), p => Assert.Contains(p.GetComponent<SpriteRenderer>().sprite, host.board.images));
    }

    [Fact]
    public void SwipeStopsBeforeAnotherKindOrComesBack()
    {
        Host host = NewGame(level: 3, open: 3);
        // The move wanted here meets a piece of another kind that is not a bomb, does not wrap,
        // and stops away from its start, so the candy must land on Stop and leave its own cell
        // empty.
        Move stop = Find(host, m => m.Met != null && m.Met != m.Own && m.Met != "Bomb" && !m.Wraps && m.Stop != (m.X, m.Y));
        Assert.Null(host.Run(stop.Command));
        Assert.Equal(stop.Own, host.Board()[stop.Stop.x, stop.Stop.y]);
        Assert.Null(host.Board()[stop.X, stop.Y]);
        Assert.All(host.Pieces(), p =>
        {
            // CellOf rounds (x + 2.24) / 0.64, so a piece at x = -1.60 counts as column 1; the
            // 0.01 tolerance shows the piece rests on that centre and is not stopped partway.
            Vector3 centre = Host.CellCentre(Host.CellOf(p).column, Host.CellOf(p).row);
            Assert.Equal(centre.x, p.transform.position.x, 0.01f);
            Assert.Equal(centre.y, p.transform.position.y, 0.01f);
        });

        // A move that meets nothing goes round the board and must leave the layout unchanged.
        Move round = Find(host, m => m.Met == null);
        string before = Layout(host);
        Assert.Null(host.Run(round.Command));
        Assert.Equal(before, Layout(host));
    }

    [Fact]
    public void MergeJoinsItsKindAndTheLastJoinWins()
    {
        Host host = NewGame();
        Move merge = Find(host, m => m.Met == m.Own);
        string[,] board = host.Board();
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 12; y++)
            {
                // Every piece except the two the merge involves is dropped, so exactly two candies
                // are left for the merge.
                if (board[x, y] != null && (x, y) != (merge.X, merge.Y) && (x, y) != merge.At)
                {
                    Drop(host, x, y);
                }
            }
        }
        Assert.Equal(2, Candies(host).Length);
        Assert.Null(host.Run(merge.Command));
        Assert.Equal(new[] { merge.Own }, Candies(host));
        Assert.Contains("Sound: merge", Output);
        Assert.Contains("Sound: win", Output);
        Assert.True(host.board.winImage.activeSelf);
        Assert.True(host.board.nextGameButton.interactable);
        // Winning level 1 raises the saved level from 1 to 2.
        Assert.Equal(2, new GameStateController().GetLevel());
    }

    [Fact]
    public void CandyIntoABombTakesBothAway()
    {
        Host host = NewGame(level: 7, open: 7);
        Move hit = Find(host, m => m.Met == "Bomb");
        int kind = Candies(host).Count(tag => tag == hit.Own);
        Assert.Null(host.Run(hit.Command));
        Assert.Contains("Sound: bomb", Output);
        Assert.True(host.board.explosionImage.activeSelf);
        Assert.DoesNotContain("Bomb", host.Board().Cast<string>());
        Assert.Equal(kind - 1, Candies(host).Count(tag => tag == hit.Own));
    }

    [Fact]
    public void UndoTakesBackOneStepAPress()
    {
        Host host = NewGame(level: 7, open: 7);
        Move hit = Find(host, m => m.Met == "Bomb");
        string before = Layout(host);
        Assert.Null(host.Run(hit.Command));
        string hitLayout = Layout(host);
        // The next move is read from the board after the bomb hit, because that hit changed the
        // layout.
        Move stop = Moves(host.Board()).First(m => m.Met != null && m.Met != m.Own && m.Stop != (m.X, m.Y));
        Assert.Null(host.Run(stop.Command));
        Assert.Null(host.Run("undo"));
        Assert.Equal(hitLayout, Layout(host));
        Assert.Null(host.Run("undo"));
        Assert.Equal(before, Layout(host));
        // A third undo with nothing left to take back keeps the starting layout.
        Assert.Null(host.Run("undo"));
        Assert.Equal(before, Layout(host));

        // A new start of the game leaves nothing to undo.
        Assert.Null(host.Run(hit.Command));
        // Replay starts the level again, so the undo after it leaves the starting layout.
        Assert.Null(host.Run("replay"));
        Assert.Null(host.Run("undo"));
        Assert.Equal(before, Layout(host));
    }

    [Fact]
    public void ReplayShowsTheSameLayoutAndPictures()
    {
        Host host = NewGame();
        Move move = Find(host, m => m.Met != null && m.Stop != (m.X, m.Y));
        string before = Layout(host);
        Assert.Null(host.Run(move.Command));
        Assert.Null(host.Run("replay"));
        Assert.Equal(before, Layout(host));

        // Replay pressed while the candy still slides leaves the new board open to swipes.
        Vector3 from = Camera.main.WorldToScreenPoint(Host.CellCentre(move.X, move.Y));
        // Pointer takes one step for the press and one for the release, without Run's loop that
        // waits for originalTag to empty and coroutines to end, so the replay below lands while
        // the candy still slides.
        Host.Pointer(from, true);
        Host.Pointer(from + Host.Directions[move.Dir], false);
        Assert.Null(host.Run("replay"));
        Assert.Equal(before, Layout(host));
        Assert.Null(host.Run(move.Command));
        // The layout changes after this swipe, which shows the replayed board still accepts
        // swipes.
        Assert.NotEqual(before, Layout(host));
    }

    [Fact]
    public void NextLevelStepsUpOrRenewsTheHighest()
    {
        Host host = NewGame(level: 2, open: 3);
        host.board.NextLevel();
        Assert.Equal("Level 3", host.board.levelText.text);
        // Level 3 is the highest opened, so a second NextLevel stays on 3 and the saved level
        // stays 3.
        host.board.NextLevel();
        Assert.Equal("Level 3", host.board.levelText.text);
        Assert.Equal(3, new GameStateController().GetLevel());
    }

    [Fact]
    public void HomeClearsTheBoard()
    {
        Host host = NewGame();
        Assert.Null(host.Run("home"));
        Assert.True(host.board.homeCanvas.enabled);
        Assert.False(host.board.gameCanvas.enabled);
        // Pieces counts active objects with a Rigidbody2D, so an empty result means no piece is
        // left active in the scene.
        Assert.Empty(host.Pieces());
    }

    [Fact]
    public void LevelAboveTheHighestIsRefused()
    {
        new GameStateController().AddLevel();
        Host host = new Host();
        Assert.Null(host.Run("level 2"));
        Assert.Equal(1, host.board.levelDropDown.value);
        Assert.DoesNotContain("Max Level Limitation", Output);
        // The saved level is 2, so asking for level 5 is refused: the dropdown keeps value 1 and
        // the limit popup appears.
        Assert.Null(host.Run("level 5"));
        Assert.Equal(1, host.board.levelDropDown.value);
        Assert.Contains("Popup: Max Level Limitation", Output);
    }

    [Fact]
    public void BombPowerUpIsFreeFirstThenPaidByAVideo()
    {
        Host host = NewGame();
        Assert.Null(host.Run("bomb"));
        // Cancel leaves the one free bomb unspent; Proceed below spends it, taking the count to 0.
        Assert.Null(host.Run("press Cancel"));
        Assert.Equal(1, new GameStateController().GetNumOfFreeBomb());
        string before = Layout(host);
        Assert.Null(host.Run("bomb"));
        Assert.Null(host.Run("press Proceed"));
        Assert.Equal(0, new GameStateController().GetNumOfFreeBomb());
        Assert.All(host.Pieces(), p => Assert.Contains(p.GetComponent<SpriteRenderer>().sprite, host.board.dropBombImages));
        (int x, int y) = Host.CellOf(host.Pieces().First());
        // Tapping a candy that shows its bomb picture removes it with the bomb sound, and undo
        // then brings back the layout from before the bomb.
        Assert.Null(host.Run("tap " + x + " " + y));
        Assert.Null(host.Board()[x, y]);
        Assert.Contains("Sound: bomb", Output);
        Assert.Null(host.Run("undo"));
        Assert.Equal(before, Layout(host));

        Assert.Null(host.Run("bomb"));
        // With no free bomb left, Proceed plays a video; the ad stub reports it finished at once,
        // so the bomb pictures show again.
        Assert.Null(host.Run("press Proceed"));
        Assert.Contains("Ad: the video for rewardedVideo was shown", Output);
        Assert.All(host.Pieces(), p => Assert.Contains(p.GetComponent<SpriteRenderer>().sprite, host.board.dropBombImages));
    }

    [Fact]
    public void InstructionShowsTheRules()
    {
        Assert.Null(new Host().Run("help"));
        Assert.Contains("Popup: Instruction\nWin the game if you can move all same candies together.", Output);
    }

    [Fact]
    public void ProgressIsKeptAndResets()
    {
        // This text is not valid JSON, so the JsonUtility stub throws ArgumentException, and the
        // assertions expect level 1 and one free bomb.
        File.WriteAllText(Path.Combine(folder, "savedGames.gd"), "{not json");
        GameStateController state = new GameStateController();
        Assert.Equal(1, state.GetLevel());
        Assert.Equal(1, state.GetNumOfFreeBomb());
        state.AddLevel();
        state.ShowVideoAd(new Host().board);
        GameStateController restarted = new GameStateController();
        Assert.Equal(2, restarted.GetLevel());
        Assert.Equal(0, restarted.GetNumOfFreeBomb());

        // After ResetLevel, a new controller reads level 1 and one free bomb again.
        restarted.ResetLevel();
        GameStateController reset = new GameStateController();
        Assert.Equal(1, reset.GetLevel());
        Assert.Equal(1, reset.GetNumOfFreeBomb());
    }
}
