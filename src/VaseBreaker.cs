using UnityEngine;

/// <summary>
/// The script on each vase's "vase_0_def": scores a landing on the tower and smashes a vase
/// that misses it.
/// </summary>
public class VaseBreaker : MonoBehaviour
{
    public bool collided;
    public int myId;
    public float perfectTolerance = 0.1f;

    private GameManager gameManager;

    private void Start()
    {
        gameManager = FindObjectOfType<GameManager>();
    }

    private void Update()
    {
        // Old vases stop simulating
        if (gameManager.vasesSpawned - myId >= gameManager.vaseDisableAfter)
        {
            GetComponent<Rigidbody>().isKinematic = true;
        }
    }

    /// <summary>
    /// Scores the first landing: on a vase during the run it adds score and combo, on the
    /// ground it smashes
    /// </summary>
    /// <param name="collision">What the vase hit</param>
    private void OnCollisionEnter(Collision collision)
    {
        if (collided)
        {
            return;
        }
        collided = true;

        VaseBreaker below = collision.gameObject.GetComponent<VaseBreaker>();
        if (below != null && !gameManager.gameOver)
        {
            gameManager.AddScore();
            // Perfect when it sits straight on the vase below
            if (Mathf.Abs(transform.position.x - below.transform.position.x) <= perfectTolerance)
            {
                gameManager.ComboAdd();
            }
            else
            {
                gameManager.ComboReset();
            }
        }
        else if (below == null && myId > 1 && !gameManager.noVaseDemolition)
        {
            // Missed the tower: the vase smashes on the ground
            Debug.Log("Vase smashed");
            Destroy(gameObject);
        }
    }
}
