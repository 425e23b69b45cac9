// The scene that Unity would load, built in code: the objects the game's scripts find, and the fields
// that the editor would set on the board. The pictures are blank placeholders with names.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
    /// <summary>
    /// Replaces the scene with a new one and returns its board, which starts at the next step.
    /// </summary>
    public static BoardController Build()
    {
        EngineLoop.scene.Clear();
        GameObject mainBoard = new GameObject("MainBoard");
        BoardController board = mainBoard.AddComponent<BoardController>();
        mainBoard.AddComponent<AudioSource>();
        board.prefab = Prefab("Box");
        board.prefabBomb = Prefab("Bomb");
        board.images = Enumerable.Range(0, 13).Select(i => new Sprite { name = "candy " + i }).ToList();
        board.dropBombImages = Enumerable.Range(0, 13).Select(i => new Sprite { name = "candy " + i + " with bomb" }).ToList();
        board.bombImage = new Sprite { name = "bomb" };
        board.wallImage = new Sprite { name = "wall" };
        board.explosionImage = Hidden("Explosion");
        board.winImage = Hidden("Win");
        board.homeCanvas = new GameObject("HomeCanvas").AddComponent<Canvas>();
        board.gameCanvas = new GameObject("GameCanvas").AddComponent<Canvas>();
        board.levelDropDown = new GameObject("LevelDropDown").AddComponent<Dropdown>();
        board.nextGameButton = new GameObject("NextButton").AddComponent<Button>();
        board.levelText = new GameObject("LevelText").AddComponent<Text>();
        board.homeObjs = new List<GameObject> { board.levelDropDown.gameObject, new GameObject("PlayButton"), new GameObject("InstructionButton") };
        board.gameObjs = new List<GameObject> { board.nextGameButton.gameObject, board.levelText.gameObject, new GameObject("GameButtons") };
        board.winSound = new AudioClip { name = "win" };
        board.mergeSound = new AudioClip { name = "merge" };
        board.bombSound = new AudioClip { name = "bomb" };
        return board;
    }

    /// <summary>
    /// A piece of the board: a candy, wall or bomb, whose 0.5 square collider meets the next piece at
    /// 0.48 on a 0.64 grid. A prefab is an asset, not in the scene.
    /// </summary>
    static GameObject Prefab(string name)
    {
        GameObject prefab = new GameObject(name);
        EngineLoop.scene.Remove(prefab);
        prefab.AddComponent<Rigidbody2D>();
        prefab.AddComponent<SpriteRenderer>();
        prefab.AddComponent<BoxController>();
        prefab.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        return prefab;
    }

    static GameObject Hidden(string name)
    {
        GameObject picture = new GameObject(name);
        picture.SetActive(false);
        return picture;
    }
}
