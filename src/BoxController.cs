/*
 * Routes collisions of the sliding box to the board: a box sharing the mover's original tag
 * merges, a bomb calls HitBomb, anything else stops the slide one step back.
 */
using UnityEngine;

public class BoxController : MonoBehaviour
{
    private BoardController boardController;

    void Start()
    {
        // Needs an object named "MainBoard" carrying the BoardController.
        boardController = GameObject.Find("MainBoard").GetComponent<BoardController>();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (gameObject.tag != null && gameObject.tag.Equals("MovingBox"))
        {
            if (other.gameObject.tag.Equals(boardController.originalTag))
            {
                boardController.MergeBox(other.gameObject);
            }
            else if (other.gameObject.tag.Equals("Bomb"))
            {
                boardController.HitBomb(other.gameObject);
            }
            else
            {
                boardController.StopMoving(true);
            }
        }
    }
}
