/*
 * Runs the sliding-box puzzle: builds boxes, walls and bombs from a Generator layout, turns a
 * swipe into a fixed-step slide of one box that wraps across the board edges, and settles the
 * slide when BoxController reports a collision through MergeBox, HitBomb or StopMoving. While a
 * box slides, originalTag holds its "BoxN" tag and the box itself is tagged "MovingBox"; an empty
 * originalTag means no move is in progress. remainBlocks counts live boxes per type and drives the
 * win check. Each finished move pushes an UndoAction, which Undo reverses by raycasting for the
 * object at the recorded position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BoardController : MonoBehaviour
{
    /// <summary>
    /// Empty means idle; during a slide it holds the moving box's "BoxN" tag, which BoxController
    /// compares against whatever the box hits to decide on a merge.
    /// </summary>
    public string originalTag = string.Empty;

    public GameObject prefab;
    public GameObject prefabBomb;
    public List<Sprite> images;
    public List<Sprite> dropBombImages;
    public Sprite bombImage;
    public Sprite wallImage;
    public GameObject explosionImage;
    public GameObject winImage;
    public Dropdown levelDropDown;
    public Button nextGameButton;
    public Text levelText;
    public Vector2 movement;
    public Canvas homeCanvas;
    public Canvas gameCanvas;
    public List<GameObject> homeObjs;
    public List<GameObject> gameObjs;

    public AudioClip winSound;
    public AudioClip mergeSound;
    public AudioClip bombSound;

    /// <summary>
    /// Wrap and snap bounds in world units: past ±2.76 on x a sliding box jumps to the opposite
    /// ±2.88, and on stopping anything beyond ±2.56 is pulled in to ±(2.56 − 0.32) = ±2.24, the
    /// outermost column centre from TranslateToVector2.
    /// </summary>
    float newXOutPos = 2.88f;
    float newXInPos = 2.56f;
    /// <summary>
    /// Same scheme on y: wrap past ±4.04 to ∓4.16, and snap anything beyond ±3.84 to ±3.52, the
    /// outermost row centre.
    /// </summary>
    float newYOutPos = 4.16f;
    float newYInPos = 3.84f;
    float boxSize = 0.32f;
    /// <summary>
    /// Distance added each physics step; one 0.64 cell takes four steps.
    /// </summary>
    float speed = 0.16f;
    private Generator generator;
    private Rigidbody2D box;
    private Vector2 originalPos;
    /// <summary>
    /// Offset 0 to 4 added to every non-final type's sprite index, fixed per generated game so
    /// Replay keeps the same look.
    /// </summary>
    private int randomImageIndex;
    private Stack<UndoAction> undoActionStack;
    private Vector3 mouseDownPos;
    /// <summary>
    /// blocks[n, i] is the cell of the i-th box of type n; nonBlocks row 0 holds wall cells and row
    /// 1 bomb cells.
    /// </summary>
    private Position[,] blocks;
    private Position[,] nonBlocks;
    /// <summary>
    /// Live box count per type number; originRemainBlocks keeps the generated counts so a replay
    /// can restore them.
    /// </summary>
    private int[] remainBlocks;
    private int[] originRemainBlocks;
    /// <summary>
    /// Every board object created by InitialGame or Undo, used for clearing, sprite swaps and
    /// finding the box to convert.
    /// </summary>
    private ArrayList gameObjList;
    private ArrayList bombObjList;
    /// <summary>
    /// Set by RewardBomb; the next release on a box removes it through HitBomb(null) instead of
    /// sliding it.
    /// </summary>
    private bool inDropBomb;
    private GameStateController gameStateController;
    private AudioSource audioSource;

    void Start()
    {
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
        undoActionStack = new Stack<UndoAction>();
        gameStateController = new GameStateController();
        // The dropdown is 0-based while GetLevel is 1-based, so this selects the highest unlocked
        // level before the home canvas is shown.
        levelDropDown.value = gameStateController.GetLevel() - 1;
        toggleCanvas(1);
        audioSource = gameObject.GetComponent<AudioSource>();
    }

    /// <summary>
    /// Id 1 shows the home canvas and its objects, 2 the game canvas; any other id hides both.
    /// Whenever the game canvas is not shown, all board objects are destroyed.
    /// </summary>
    void toggleCanvas(int canvasId)
    {
        bool homeFlag = canvasId == 1;
        homeCanvas.enabled = homeFlag;
        foreach (GameObject go in homeObjs)
        {
            go.SetActive(homeFlag);
        }
        bool gameFlag = canvasId == 2;
        gameCanvas.enabled = gameFlag;
        foreach (GameObject go in gameObjs)
        {
            go.SetActive(gameFlag);
        }
        if (!gameFlag)
        {
            RemoveAllBoxObjects();
        }
    }

    /// <summary>
    /// Builds the board for the selected level. With genNewGame false the previous layout is reused
    /// and only the counts, objects, undo steps and move in progress are reset, so Replay needs an
    /// earlier generated game.
    /// </summary>
    public void InitialGame(bool genNewGame)
    {
        toggleCanvas(2);
        winImage.SetActive(false);
        nextGameButton.interactable = false;
        // The dropdown index is 0-based, so index 0 is shown as "Level 1".
        int level = levelDropDown.value;
        levelText.text = "Level " + (level + 1);

        if (genNewGame)
        {
            // A fresh Generator and a new image offset are made only here; with genNewGame false
            // the stored layout and offset are kept.
            generator = new Generator();
            generator.generateInitialSetup(level);
            blocks = generator.getBlocks();
            nonBlocks = generator.getNonBlocks();
            originRemainBlocks = generator.getRemainBlocks();
            System.Random random = new System.Random();
            randomImageIndex = random.Next(0, 5);
            // Allocated only for a new game; the copy below resets the counts on every call,
            // including Replay.
            remainBlocks = new int[originRemainBlocks.Length];
        }

        originRemainBlocks.CopyTo(remainBlocks, 0);
        // Also creates gameObjList on the first call, so it must run before the loops below add to
        // it.
        RemoveAllBoxObjects();
        RemoveAllDropBombImages();
        undoActionStack.Clear();
        originalTag = string.Empty;

        // Box types are numbered 2 to numOfType + 1 and the number is kept in the tag ("Box3" for
        // type 3), which merges, undo and sprite swaps parse back with Substring(3).
        for (int n = 2; n <= Generator.numOfType + 1; n++)
        {
            for (int i = 0; i < remainBlocks[n]; i++)
            {
                GameObject go = Instantiate(prefab, TranslateToVector2(blocks[n, i]), Quaternion.identity);
                gameObjList.Add(go);
                go.GetComponent<SpriteRenderer>().sprite = images[GetImageIndex(n)];
                go.tag = "Box" + n;
            }
        }

        // Walls and bombs share the box prefab; only tag and sprite tell them apart, and the "Box"
        // tag check in FixedUpdate keeps them from being moved.
        for (int i = 0; i < Generator.numOfWall; i++)
        {
            GameObject go = Instantiate(prefab, TranslateToVector2(nonBlocks[0, i]), Quaternion.identity);
            gameObjList.Add(go);
            go.GetComponent<SpriteRenderer>().sprite = wallImage;
            go.tag = "Wall";
        }

        for (int i = 0; i < Generator.numOfBomb; i++)
        {
            GameObject go = Instantiate(prefab, TranslateToVector2(nonBlocks[1, i]), Quaternion.identity);
            gameObjList.Add(go);
            go.GetComponent<SpriteRenderer>().sprite = bombImage;
            go.tag = "Bomb";
        }
    }

    /// <summary>
    /// Non-final types map to type − 1 plus the game's offset, e.g. type 3 with offset 2 gives
    /// sprite 4; the final type always uses sprite 0.
    /// </summary>
    int GetImageIndex(int type)
    {
        int index = type - 1 + randomImageIndex;
        if (type == Generator.finalType)
        {
            index = 0;
        }
        return index;
    }

    /// <summary>
    /// Destroys every listed object and always leaves a new empty list, so it also creates the list
    /// when none exists yet.
    /// </summary>
    void RemoveAllBoxObjects()
    {
        if (gameObjList != null)
        {
            foreach (GameObject go in gameObjList)
            {
                // Unity's bool conversion also skips objects that are already destroyed.
                if (go != null && go)
                {
                    go.SetActive(false);
                    UnityEngine.Object.Destroy(go);
                }
            }
            gameObjList.Clear();
        }
        gameObjList = new ArrayList();
    }

    /// <summary>
    /// Puts the normal sprites back on the boxes after bomb-drop mode; no objects are removed.
    /// </summary>
    void RemoveAllDropBombImages()
    {
        if (gameObjList != null)
        {
            foreach (GameObject go in gameObjList)
            {
                if (go != null && go && go.tag != null && go.tag.StartsWith("Box"))
                {
                    // The type number follows "Box", e.g. "Box4" gives 4.
                    int n = int.Parse(go.tag.Substring(3));
                    go.GetComponent<SpriteRenderer>().sprite = images[GetImageIndex(n)];
                }
            }
        }
    }

    /// <summary>
    /// Maps a grid cell to world space at 0.64 per cell: cell (0, 0) lands at (−2.24, −3.52) and x
    /// = 7 at 2.24.
    /// </summary>
    Vector3 TranslateToVector2(Position pos)
    {
        float x = -2.24f + pos.x * 0.64f;
        float y = -3.52f + pos.y * 0.64f;
        return new Vector3(x, y, 0f);
    }

    /// <summary>
    /// Polls input each physics step. A press picks the object under the pointer and remembers
    /// where it started; a release either removes it in bomb-drop mode or sets a slide direction;
    /// then any box tagged "MovingBox" advances one step.
    /// </summary>
    void FixedUpdate()
    {
        if (Input.GetMouseButtonDown(0) || ((Input.touchCount > 0) && (Input.GetTouch(0).phase == TouchPhase.Began)))
        {
            // Presses during a slide are ignored, so the selected box and its start position
            // cannot change mid-move.
            if (originalTag.Equals(string.Empty))
            {
                if (Input.GetMouseButtonDown(0))
                {
                    mouseDownPos = Input.mousePosition;
                }
                else
                {
                    mouseDownPos = Input.GetTouch(0).position;
                }
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit2D rayHit = Physics2D.Raycast(ray.origin, ray.direction);
                if (rayHit.collider != null)
                {
		            box = rayHit.collider.gameObject.GetComponent<Rigidbody2D>();
		            originalPos = box.position;
                    Debug.Log("Button Down: " + box.tag + ", pos=" + box.position.x + "," + box.position.y);
                }
                movement = new Vector2(0f, 0f);
            }
        }
        if (Input.GetMouseButtonUp(0) || ((Input.touchCount > 0) && (Input.GetTouch(0).phase == TouchPhase.Ended)))
        {
            // Only a selected "Box" object can be released into a move, so walls and bombs never
            // slide, and nothing happens while a slide is still running.
            if (box != null && originalTag.Equals(string.Empty) && box.tag.StartsWith("Box"))
            {
                if (inDropBomb)
                {
                    // Raycasts again at the box's own screen position after the normal sprites are
                    // back, then hands it to HitBomb with no bomb object, which removes it and
                    // records an undo entry.
                    Vector2 pos = Camera.main.WorldToScreenPoint(box.position);
                    RemoveAllDropBombImages();
                    Ray ray = Camera.main.ScreenPointToRay(pos);
                    RaycastHit2D rayHit = Physics2D.Raycast(ray.origin, ray.direction);
                    if (rayHit.collider != null)
                    {
                        box = rayHit.collider.gameObject.GetComponent<Rigidbody2D>();
                        if (box != null)
                        {
                            originalTag = box.tag;
                            movement = new Vector2(0f, 0f);
                            HitBomb(null);
                        }
                        inDropBomb = false;
                    }
                }
                else
                {
                    Vector3 mouseUpPos;
                    if (Input.GetMouseButtonUp(0))
                    {
                        mouseUpPos = Input.mousePosition;
                    }
                    else
                    {
                        mouseUpPos = Input.GetTouch(0).position;
                    }
                    float xdiff = mouseUpPos.x - mouseDownPos.x;
                    float ydiff = mouseUpPos.y - mouseDownPos.y;
                    // The longer axis of the drag picks the direction. With equal x and y drag,
                    // such as a tap with no movement, movement stays at the zero set on press; the
                    // box is still tagged as moving, and the step below ends the move at once.
                    if (Math.Abs(xdiff) > Math.Abs(ydiff))
                    {
                        if (xdiff > 0)
                        {
                            movement = new Vector2(speed, 0f);
                        }
                        else
                        {
                            movement = new Vector2(-speed, 0f);
                        }
                    }
                    else if (Math.Abs(xdiff) < Math.Abs(ydiff))
                    {
                        if (ydiff > 0)
                        {
                            movement = new Vector2(0f, speed);
                        }
                        else
                        {
                            movement = new Vector2(0f, -speed);
                        }
                    }
                    // Retagging to "MovingBox" is what lets the step below move it and lets
                    // BoxController act on its collisions.
                    originalTag = box.tag;
                    box.gameObject.tag = "MovingBox";
                }
            }
        }
        if (box != null && box.tag.StartsWith("MovingBox"))
        {
            float xpos = box.position.x + movement.x;
            float ypos = box.position.y + movement.y;
            // Wrap-around, e.g. moving left from x = −2.24: −2.40, −2.56, −2.72, then −2.88 is
            // past −2.76, so x jumps to 2.88 and keeps moving left from the right side.
            if ((xpos < -2.76) && (movement.x < 0))
            {
                xpos = newXOutPos;
            }
            else if ((xpos > 2.76f) && (movement.x > 0))
            {
                xpos = -newXOutPos;
            }
            if ((ypos < -4.04) && (movement.y < 0))
            {
                ypos = newYOutPos;
            }
            else if ((ypos > 4.04f) && (movement.y > 0))
            {
                ypos = -newYOutPos;
            }
            box.MovePosition(new Vector2(xpos, ypos));
            // Back at its start within 0.01 means the box went all the way round without hitting
            // anything, so the move ends there.
            if (Math.Abs(xpos - originalPos.x) < 0.01 && Math.Abs(ypos - originalPos.y) < 0.01)
            {
                StopMoving(false);
            }
        }
    }

    /// <summary>
    /// Shrinks and destroys the hit bomb over a few frames and clears the selected box.
    /// </summary>
    void DestroyBomb(GameObject hitBox)
    {
        IEnumerator coroutine = WaitAndDestroyBomb(hitBox);
        StartCoroutine(coroutine);
        box = null;
    }

    /// <summary>
    /// Four steps 0.02 s apart, each taking 0.1 off the x and y scale, then the object is
    /// deactivated and destroyed.
    /// </summary>
    IEnumerator WaitAndDestroyBomb(GameObject bombBox)
    {
        float waitTime = 0.02f;
        for (int i = 1; i < 5; i++)
        {
            yield return new WaitForSeconds(waitTime);
            bombBox.transform.localScale -= new Vector3(0.1f, 0.1f, 0);
        }
        bombBox.gameObject.SetActive(false);
        UnityEngine.Object.Destroy(bombBox);
    }

    /// <summary>
    /// Removes the moving box named by originalTag, either when it hits a bomb or, with hitBox
    /// null, when chosen in bomb-drop mode. It then runs the same single-box check as MergeBox and
    /// pushes an undo entry.
    /// </summary>
    public void HitBomb(GameObject hitBox)
    {
        audioSource.clip = bombSound;
        audioSource.Play();

        int n = int.Parse(originalTag.Substring(3));
        Vector2 convertPos = new Vector2(0f, 0f);
        bool isConverted = false;
        remainBlocks[n]--;
        // Explosion reads box.position, so it has to run before MergeAndDestroy sets box to null.
        Explosion();
        MergeAndDestroy();
        if (hitBox != null)
        {
            DestroyBomb(hitBox);
        }
        // When one box of the type is left, counter sums counts from type 1 upward and stops at
        // the first type with more than one box. It ends at exactly 1 only when a single box is
        // left on the whole board, which is the win. Otherwise the lone box of type n becomes the
        // final type so it can still join the others.
        if (remainBlocks[n] == 1)
        {
            int counter = 0;
            for (int i = 1; i <= Generator.numOfType + 1; i++)
            {
                counter += remainBlocks[i];
                if (remainBlocks[i] > 1)
                {
                    break;
                }
            }
            if (counter == 1)
            {
                YouWin();
            }
            else
            {
                string tag = "Box" + n;
                // The first box in gameObjList with this tag is converted, and its position is
                // saved so Undo can find it again.
                foreach (GameObject go in gameObjList)
                {
                    if (go != null && go.tag.Equals(tag))
                    {
                        go.GetComponent<SpriteRenderer>().sprite = images[Generator.finalType - 1];
                        remainBlocks[Generator.finalType]++;
                        go.tag = "Box" + Generator.finalType;
                        remainBlocks[n]--;
                        convertPos = go.GetComponent<Rigidbody2D>().position;
                        isConverted = true;
                        break;
                    }
                }
            }
        }
        // 999 in the new position marks that there was no bomb object, so Undo does not recreate
        // one.
        if (hitBox == null)
        {
            UndoAction undoAction = new UndoAction(originalPos.x, originalPos.y, 999f, 999f, originalTag, false, true, true, isConverted, convertPos);
            undoActionStack.Push(undoAction);
        }
        else
        {
            UndoAction undoAction = new UndoAction(originalPos.x, originalPos.y, hitBox.transform.position.x, hitBox.transform.position.y, originalTag, false, true, true, isConverted, convertPos);
            undoActionStack.Push(undoAction);
        }
        originalTag = string.Empty;
    }

    /// <summary>
    /// Ends a slide. With moveBack true, as after a collision, the box first steps back one
    /// movement out of the object it touched. Its "BoxN" tag returns, and a box left in the wrap
    /// margin is snapped to the outermost cell on the opposite side, e.g. x = 2.72 becomes −2.24. A
    /// plain, non-merge undo entry is pushed.
    /// </summary>
    public void StopMoving(Boolean moveBack)
    {
        // Does nothing when no move is in progress, so collision reports after the move has ended
        // have no effect.
        if (box != null && !originalTag.Equals(string.Empty))
        {
            if (moveBack)
            {
                box.MovePosition(new Vector2(box.position.x - movement.x, box.position.y - movement.y));
            }
            movement = new Vector2(0f, 0f);
            box.tag = originalTag;
            float xpos = box.position.x;
            float ypos = box.position.y;
            // Only one axis is corrected, matching a slide that runs along a single axis.
            if (Math.Abs(xpos) > newXInPos || Math.Abs(ypos) > newYInPos)
            {
                    if (Math.Abs(xpos) > newXInPos)
                    {
                        if (xpos > 0)
                        {
                            xpos = -newXInPos + boxSize;
                        }
                        else
                        {
                            xpos = newXInPos - boxSize;
                        }
                    }
                    else if (Math.Abs(ypos) > newYInPos)
                    {
                        if (ypos > 0)
                        {
                            ypos = -newYInPos + boxSize;
                        }
                        else
                        {
                            ypos = newYInPos - boxSize;
                        }
                    }
                box.MovePosition(new Vector2(xpos, ypos));
            }
            SpriteRenderer spriteRenderer = box.GetComponent<SpriteRenderer>();
            spriteRenderer.sortingOrder = 0;
            UndoAction undoAction = new UndoAction(originalPos.x, originalPos.y, xpos, ypos, originalTag, false, false);
            undoActionStack.Push(undoAction);
            box = null;
            originalTag = string.Empty;
        }
    }

    /// <summary>
    /// Called when the moving box touches another box with its original tag: the moving box is
    /// removed and hitBox stays. If that leaves one box of the type, the same test as in HitBomb
    /// either declares the win or turns hitBox into the final type.
    /// </summary>
    public void MergeBox(GameObject hitBox)
    {
        audioSource.clip = mergeSound;
        audioSource.Play();

        int n = int.Parse(originalTag.Substring(3));
        remainBlocks[n]--;
        MergeAndDestroy();
        if (remainBlocks[n] == 1)
        {
            int counter = 0;
            for (int i = 1; i <= Generator.numOfType + 1; i++)
            {
                counter += remainBlocks[i];
                if (remainBlocks[i] > 1)
                {
                    break;
                }
            }
            if (counter == 1)
            {
                YouWin();
            }
            else
            {
                hitBox.GetComponent<SpriteRenderer>().sprite = images[Generator.finalType - 1];
                remainBlocks[Generator.finalType]++;
                hitBox.tag = "Box" + Generator.finalType;
                remainBlocks[n]--;
            }
        }
        // The new position is hitBox's, so Undo raycasts there to find the surviving box.
        UndoAction undoAction = new UndoAction(originalPos.x, originalPos.y, hitBox.transform.position.x, hitBox.transform.position.y, originalTag, false, true);
        undoActionStack.Push(undoAction);
        originalTag = string.Empty;
    }

    /// <summary>
    /// Retagging to "Finish" takes the box out of every "MovingBox" and "Box" check, so it neither
    /// keeps sliding nor triggers more collisions while it shrinks.
    /// </summary>
    void MergeAndDestroy()
    {
        box.tag = "Finish";
        // Steps back one movement, out of the object it ran into.
        box.MovePosition(new Vector2(box.position.x - movement.x, box.position.y - movement.y));
        movement = new Vector2(0f, 0f);
        gameObjList.Remove(box);
        IEnumerator coroutine = WaitAndMergeBox(box);
        StartCoroutine(coroutine);
        box = null;
    }

    IEnumerator WaitAndMergeBox(Rigidbody2D mergedBox)
    {
        float waitTime = 0.02f;
        for (int i = 1; i < 5; i++)
        {
            yield return new WaitForSeconds(waitTime);
            mergedBox.transform.localScale -= new Vector3(0.1f, 0.1f, 0);
        }
        mergedBox.gameObject.SetActive(false);
        UnityEngine.Object.Destroy(mergedBox);
    }

    /// <summary>
    /// Places the explosion on the removed box and enables the next-game button.
    /// </summary>
    void Explosion()
    {
        explosionImage.transform.localScale = new Vector3(0.1f, 0.1f, 0);
        explosionImage.transform.position = box.position;
        explosionImage.SetActive(true);
        IEnumerator coroutine = WaitAndExplosion();
        StartCoroutine(coroutine);
        nextGameButton.interactable = true;
    }

    /// <summary>
    /// Grows the explosion from 0.1 to 1.0 scale in nine steps 0.03 s apart, then sets its scale to
    /// zero to hide it.
    /// </summary>
    IEnumerator WaitAndExplosion()
    {
        float waitTime = 0.03f;
        for (int i = 1; i < 10; i++)
        {
            yield return new WaitForSeconds(waitTime);
            explosionImage.transform.localScale += new Vector3(0.1f, 0.1f, 0);
        }
        explosionImage.transform.localScale = new Vector3(0.0f, 0.0f, 0);
    }

    /// <summary>
    /// Unlocks one more level only when the game was played at the highest unlocked level and that
    /// level is below 19.
    /// </summary>
    void YouWin()
    {
        if ((levelDropDown.value == (gameStateController.GetLevel() - 1)) &&
            gameStateController.GetLevel() < 19)
        {
            gameStateController.AddLevel();
        }
        audioSource.clip = winSound;
        audioSource.Play();
        winImage.transform.localScale = new Vector3(0.1f, 0.1f, 0);
        winImage.SetActive(true);
        IEnumerator coroutine = WaitAndShowWin();
        StartCoroutine(coroutine);
        nextGameButton.interactable = true;
    }

    /// <summary>
    /// Nineteen steps 0.05 s apart grow the win image from 0.1 to 0.575 scale.
    /// </summary>
    IEnumerator WaitAndShowWin()
    {
        float waitTime = 0.05f;
        for (int i = 1; i < 20; i++)
        {
            yield return new WaitForSeconds(waitTime);
            winImage.transform.localScale += new Vector3(0.025f, 0.025f, 0);
        }
    }

    public void Replay()
    {
        gameStateController.ReplayGame();
        InitialGame(false);
    }

    public void NewGame()
    {
        gameStateController.NewGame();
        InitialGame(true);
    }

    public void Home()
    {
        toggleCanvas(1);
    }

    /// <summary>
    /// At the highest unlocked level, where Next is on after a bomb and not a win, this makes a new
    /// game of that level; below it, it just steps the dropdown; at the top, it makes a new game of
    /// the same level.
    /// </summary>
    public void NextLevel()
    {
        // The dropdown value is 0-based, so it equals GetLevel() − 1 only at the highest unlocked
        // level.
        if ((levelDropDown.value == (gameStateController.GetLevel() - 1)) &&
            gameStateController.GetLevel() < 19)
        {
            gameStateController.NextLevel();
            levelDropDown.value = gameStateController.GetLevel() - 1;
        }
        else if (levelDropDown.value < 19)
        {
            gameStateController.NewGame();
            levelDropDown.value++;
        }
        else
        {
            gameStateController.NewGame();
        }
        nextGameButton.interactable = false;
        InitialGame(true);
    }

    /// <summary>
    /// Pops one entry and reverses it. Bomb entries rebuild the removed box at its old position,
    /// rebuild the bomb unless the 999 marker is set, and revert any conversion. Other entries find
    /// the object at the recorded new position by casting a ray from the camera through it.
    /// </summary>
    public void Undo()
    {
        if (undoActionStack.Count == 0)
        {
            return;
        }
        UndoAction undoAction = undoActionStack.Pop();
        if (undoAction != null && !undoAction.isDone)
        {
            if (undoAction.isBomb)
            {
                // Revert the bomb action
                int n = int.Parse(undoAction.Tag.Substring(3));
                if (undoAction.isConverted)
                {
                    // Undo the converted happens.
                    Vector2 pos = Camera.main.WorldToScreenPoint(undoAction.convertPos);
                    Ray ray = Camera.main.ScreenPointToRay(pos);
                    RaycastHit2D rayHit = Physics2D.Raycast(ray.origin, ray.direction);
                    if (rayHit.collider != null)
                    {
                        Rigidbody2D box = rayHit.collider.gameObject.GetComponent<Rigidbody2D>();
                        if (box != null)
                        {
                            box.GetComponent<SpriteRenderer>().sprite = images[n - 1 + randomImageIndex];
                            box.tag = "Box" + n;
                            remainBlocks[n]++;
                            remainBlocks[Generator.finalType]--;
                        }
                    }
                }
                // The removed box is rebuilt as a new object with its type's tag and sprite, and
                // its count goes back up.
                GameObject go = Instantiate(prefab, undoAction.oldPos, Quaternion.identity);
                gameObjList.Add(go);
                go.GetComponent<SpriteRenderer>().sprite = images[GetImageIndex(n)];
                go.tag = "Box" + n;
                remainBlocks[n]++;

                // for bomb used and no hitBox
                if (undoAction.newPos.x != 999f)
                {
                    GameObject go2 = Instantiate(prefab, undoAction.newPos, Quaternion.identity);
                    gameObjList.Add(go2);
                    go2.GetComponent<SpriteRenderer>().sprite = bombImage;
                    go2.tag = "Bomb";
                }
            }
            else
            {
                Vector2 pos = Camera.main.WorldToScreenPoint(undoAction.newPos);
                Ray ray = Camera.main.ScreenPointToRay(pos);
                RaycastHit2D rayHit = Physics2D.Raycast(ray.origin, ray.direction);
                if (rayHit.collider != null)
                {
                    Rigidbody2D box = rayHit.collider.gameObject.GetComponent<Rigidbody2D>();
                    if (box != null)
                    {
                        // If the surviving box is now the final type while the moved box was not,
                        // that merge converted it, so it goes back to the moved box's type before
                        // the moved box is rebuilt at its old position.
                        if (undoAction.isMerged)
                        {
                            // Undo the merge
                            int n = int.Parse(box.tag.Substring(3));
                            int n2 = int.Parse(undoAction.Tag.Substring(3));
                            if (n == Generator.finalType && n2 != Generator.finalType)
                            {
                                box.GetComponent<SpriteRenderer>().sprite = images[n2 - 1 + randomImageIndex];
                                box.tag = "Box" + n2;
                                remainBlocks[n2]++;
                                remainBlocks[Generator.finalType]--;
                            }
                            GameObject go = Instantiate(prefab, undoAction.oldPos, Quaternion.identity);
                            gameObjList.Add(go);
                            if (n2 == Generator.finalType)
                            {
                                go.GetComponent<SpriteRenderer>().sprite = images[n2 - 1];
                            }
                            else
                            {
                                go.GetComponent<SpriteRenderer>().sprite = images[n2 - 1 + randomImageIndex];
                            }
                            go.tag = "Box" + n2;
                            remainBlocks[n2]++;
                        }
                        else
                        {
                            // A plain slide is undone by moving the box back to where it started.
                            box.MovePosition(undoAction.oldPos);
                        }
                    }
                }
            }
            undoAction.isDone = true;
        }
    }

    /// <summary>
    /// Keeps the dropdown at or below the highest unlocked level, snapping it back and showing a
    /// popup.
    /// </summary>
    public void OnLevelDropDownChanged()
    {
        if (levelDropDown.value >= gameStateController.GetLevel())
        {
            levelDropDown.value = gameStateController.GetLevel() - 1;
            MNPopup popup = new MNPopup("Max Level Limitation", "You can play at most level " + gameStateController.GetLevel() + " only. ");
            popup.AddAction("OK", () =>
            {
                Debug.Log("Reach max limit");
            });
            popup.Show();
        }
    }

    /// <summary>
    /// Asks for confirmation; on Proceed the request goes to GameStateController.ShowVideoAd with
    /// this controller.
    /// </summary>
    public void Bomb()
    {
        int numOfFreeBomb = gameStateController.GetNumOfFreeBomb();
        string msg = string.Empty;
        if (numOfFreeBomb > 0)
        {
            msg = "You can drop a bomb to remove any one of the Candy in the game. You have " + numOfFreeBomb + " free bomb. Would you use it now? ";
        }
        else
        {
            msg = "You can drop a bomb to remove any one of the Candy in the game. You don't have any free bomb. You can get one by viewing a short video advertisement. Proceed? ";
        }
        MNPopup popup = new MNPopup("Drop a Bomb?", msg);
        popup.AddAction("Proceed", () => {
            BombAction();
        });
        popup.AddAction("Cancel", () => {
            Debug.Log("Cancel bomb");
        });
        popup.Show();
    }

    private void BombAction()
    {
        gameStateController.ShowVideoAd(this);
    }

    /// <summary>
    /// Arms bomb-drop mode: every object with a Rigidbody2D that is not a bomb or wall shows its
    /// bomb-drop sprite, any selection is dropped, and the next released box is removed in
    /// FixedUpdate.
    /// </summary>
    public void RewardBomb()
    {
        foreach (GameObject go in gameObjList)
        {
            if (go != null && go && !go.tag.Equals("Bomb") && !go.tag.Equals("Wall"))
            {
                Rigidbody2D rigidbody = go.GetComponent<Rigidbody2D>();
                if (rigidbody != null)
                {
                    int n = int.Parse(go.tag.Substring(3));
                    go.GetComponent<SpriteRenderer>().sprite = dropBombImages[GetImageIndex(n)];
                }
            }
        }
        box = null;
        originalTag = string.Empty;
        inDropBomb = true;
    }

    public void Instruction()
    {
        MNPopup popup = new MNPopup("Instruction", "Win the game if you can move all same candies together.\nAfter you win, you can play next level by clicking " +
            "<Next Level>. Otherwise, you can only play the level you reach.\nThe game can randomly generate a totally new game every time you play. You can click the <Replay>" +
            " button to play the same game or click <New Game> to generate a new one in same level.");
        popup.AddAction("OK", () =>
        {
            Debug.Log("Instruction()");
        });
        popup.Show();
    }
}
