/*
 * Counts the colliders tagged Wall that currently overlap this trigger, so IsTriggeredWall stays
 * true until every overlapping wall has left.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class StateTrigger : MonoBehaviour
{
    protected int triggeredWallCount = 0;
    public bool IsTriggeredWall => triggeredWallCount > 0;
    protected void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Wall"))
        {
            triggeredWallCount += 1;
        }
    }

    protected void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Wall"))
        {
            triggeredWallCount -= 1;
        }
    }
}
