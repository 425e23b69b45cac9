// The host's part at play time: a player's commands turned into what Unity would do (clicks on the
// buttons, the dropdown, presses and releases on the board, steps of the frame loop), and the screen
// printed as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class Host
{
    public const int Levels = 20;
    public const string Help = "Commands: new, replay, next, home, undo, bomb, help, level N (1 to 20), "
        + "swipe COL ROW up|down|left|right, tap COL ROW (COL 0 to 7, ROW 0 to 11), press LABEL (a popup's button).";
    const int MaxSteps = 1000;

    public static readonly Dictionary<string, Vector3> Directions = new Dictionary<string, Vector3>
    {
        { "up", new Vector3(0f, 64f, 0f) },
        { "down", new Vector3(0f, -64f, 0f) },
        { "left", new Vector3(-64f, 0f, 0f) },
        { "right", new Vector3(64f, 0f, 0f) },
    };

    public readonly BoardController board;

    /// <summary>
    /// Loads the scene and runs its first step, in which the board starts.
    /// </summary>
    public Host()
    {
        board = Scene.Build();
        EngineLoop.Step();
    }

    /// <summary>
    /// Plays one command, then steps until the move and its animations are over; returns why a
    /// command is refused, else null.
    /// </summary>
    public string Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string command = words.FirstOrDefault() ?? string.Empty;
        bool onGameScreen = board.gameCanvas.enabled;
        if (!onGameScreen && new[] { "replay", "next", "undo", "bomb", "swipe", "tap" }.Contains(command))
        {
            return "That is on the game screen: start one with new.";
        }
        switch (command)
        {
            case "new": board.NewGame(); break;
            case "replay": board.Replay(); break;
            case "home": board.Home(); break;
            case "undo": board.Undo(); break;
            case "bomb": board.Bomb(); break;
            case "help": board.Instruction(); break;
            case "next":
                if (!board.nextGameButton.interactable)
                {
                    return "The Next button is off.";
                }
                board.NextLevel();
                break;
            case "level" when words.Length == 2 && int.TryParse(words[1], out int level) && level >= 1 && level <= Levels:
                board.levelDropDown.value = level - 1;
                board.OnLevelDropDownChanged();
                break;
            case "swipe" when words.Length == 4 && Directions.ContainsKey(words[3]) && ScreenPoint(words[1], words[2], out Vector3 from):
                Pointer(from, true);
                Pointer(from + Directions[words[3]], false);
                break;
            case "tap" when words.Length == 3 && ScreenPoint(words[1], words[2], out Vector3 point):
                Pointer(point, true);
                Pointer(point, false);
                break;
            case "press" when words.Length > 1:
                if (MNPopup.showing == null || !MNPopup.showing.Click(string.Join(" ", words.Skip(1))))
                {
                    return "No popup shows that button.";
                }
                break;
            default:
                return "Not understood, or off the board. " + Help;
        }
        // The step after the move and its animations end applies what they left pending.
        bool busy;
        int steps = 0;
        do
        {
            busy = board.originalTag != string.Empty || EngineLoop.runningCoroutines > 0;
            EngineLoop.Step();
        }
        while (busy && ++steps < MaxSteps);
        return null;
    }

    /// <summary>
    /// What lies on each cell, [column, row]: the tag of the piece there ("Box3", "Wall", "Bomb"), or
    /// null.
    /// </summary>
    public string[,] Board()
    {
        string[,] cells = new string[8, 12];
        foreach (GameObject piece in Pieces())
        {
            (int column, int row) = CellOf(piece);
            if (column >= 0 && column < 8 && row >= 0 && row < 12)
            {
                cells[column, row] = piece.tag;
            }
        }
        return cells;
    }

    /// <summary>
    /// Where a cell's centre lies in the world, as BoardController places the pieces.
    /// </summary>
    public static Vector3 CellCentre(int column, int row) => new Vector3(-2.24f + column * 0.64f, -3.52f + row * 0.64f, 0f);

    public static (int column, int row) CellOf(GameObject piece)
    {
        return ((int)Math.Round((piece.transform.position.x + 2.24f) / 0.64f), (int)Math.Round((piece.transform.position.y + 3.52f) / 0.64f));
    }

    /// <summary>
    /// The pieces on the board: active objects with a body.
    /// </summary>
    public IEnumerable<GameObject> Pieces()
    {
        return EngineLoop.scene.Where(go => go.activeSelf && go.GetComponent<Rigidbody2D>() != null);
    }

    public string Screen()
    {
        if (!board.gameCanvas.enabled)
        {
            return "== Home == level " + (board.levelDropDown.value + 1) + " chosen";
        }
        StringBuilder screen = new StringBuilder("== Game == " + board.levelText.text + "\n");
        bool bombPictures = Pieces().Any(p => board.dropBombImages.Contains(p.GetComponent<SpriteRenderer>().sprite));
        screen.AppendLine(bombPictures ? "Board, candies showing their bomb pictures: tap one" : "Board");
        string[,] cells = Board();
        for (int row = 11; row >= 0; row--)
        {
            screen.AppendLine(string.Concat(Enumerable.Range(0, 8).Select(column => " " + Cell(cells[column, row]))));
        }
        screen.Append("Win picture: " + (board.winImage.activeSelf ? "shown" : "hidden"));
        return screen.Append(", Next button: " + (board.nextGameButton.interactable ? "on" : "off")).ToString();
    }

    static string Cell(string tag)
    {
        if (tag == null)
        {
            return ".";
        }
        return tag.StartsWith("Box") ? tag.Substring(3) : tag.Substring(0, 1);
    }

    static bool ScreenPoint(string column, string row, out Vector3 point)
    {
        point = default;
        if (!int.TryParse(column, out int x) || !int.TryParse(row, out int y) || x < 0 || x > 7 || y < 0 || y > 11)
        {
            return false;
        }
        point = Camera.main.WorldToScreenPoint(CellCentre(x, y));
        return true;
    }

    public static void Pointer(Vector3 point, bool press)
    {
        Input.mousePosition = point;
        Input.buttonPressed = press;
        Input.buttonReleased = !press;
        EngineLoop.Step();
    }
}
