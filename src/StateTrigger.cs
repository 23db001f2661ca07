using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class StateTrigger : MonoBehaviour
{
    protected bool bTriggeredWall = false;
    public bool IsTriggeredWall => bTriggeredWall;
    protected void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Wall"))
        {
            bTriggeredWall = true;
        }
    }

    protected void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Wall"))
        {
            bTriggeredWall = false;
        }
    }
}
