/*
 * Reads the keyboard each frame and turns it into a level reset, an undo or moves on the
 * PlayerMovement on the same object. A reset or undo ends that frame's handling, so no move is
 * sent in that frame. Otherwise at most one horizontal and one vertical move go out per frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(PlayerMovement))]
public class PlayerInput : MonoBehaviour
{
    [HideInInspector] protected PlayerMovement playerMovement;

    protected void Awake()
    {
        playerMovement = GetComponent<PlayerMovement>();
    }

    protected void Update()
    {
        // Left Ctrl must be held when R is pressed. R alone does nothing.
        if(Input.GetKeyDown(KeyCode.R) && Input.GetKey(KeyCode.LeftControl))
        {
            ResetLevel();

            return;
        }

        //Undo
        if(Input.GetKeyDown(KeyCode.Z))
        {
            playerMovement.DoUndo();

            return;
        }

        //Move Horizontal
        if(Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
        {
            // Called on every frame the key is held, with true only on the frame it was first
            // pressed. Left wins when left and right are both held.
            playerMovement.DoMoveLeft(Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A));
        }
        else if(Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
        {
            playerMovement.DoMoveRight(Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D));
        }

        //Vertical bevhaves differently because of gravity
        if(Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W))
        {
            // Vertical moves fire only on the frame the key is pressed, never while it is held,
            // and always pass true.
            playerMovement.DoMoveUp(true);
        }
        else if(Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S))
        {
            playerMovement.DoMoveDown(true);
        }
    }

    protected void ResetLevel()
    {
        Scene scene = SceneManager.GetActiveScene();

        // Reloads the active scene by its name.
        SceneManager.LoadScene(scene.name);
    }
}
