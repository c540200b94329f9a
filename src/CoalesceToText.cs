/*
 * Spawns a gridWidth by gridHeight grid of lightPrefab copies under this object and, after a
 * delay, glides every copy from its grid cell onto one of the AlmaSimPoints offsets. Start fills
 * two parallel arrays, instances and targetPositions, which share one index, and then launches the
 * MoveToText coroutine, which reads both. The grid usually holds far more copies than there are
 * points, so several copies end up stacked on each point.
 */
using UnityEngine;

/// <summary>
/// Re-use this to create any animated text coalescing.
/// </summary>
public class CoalesceToText : MonoBehaviour
{
    public GameObject lightPrefab;
    public int gridWidth = 40;
    public int gridHeight = 25;
    public float spacing = 0.5f;
    public float moveDuration = 5f;
    public float delayBeforeMove = 2f;

    private GameObject[] instances;
    private Vector3[] targetPositions;

    /// <summary>
    /// Fifty-eight offsets in grid units, all with y zero, spanning x 0 to 26 and z 0 to 4; Start
    /// multiplies them by spacing.
    /// </summary>
    private Vector3[] AlmaSimPoints = new Vector3[]
    {
        new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(0, 0, 2), new Vector3(0, 0, 3), new Vector3(0, 0, 4), new Vector3(1, 0, 4), new Vector3(2, 0, 3), new Vector3(2, 0, 1), new Vector3(1, 0, 2),
        new Vector3(4, 0, 0), new Vector3(4, 0, 1), new Vector3(4, 0, 2), new Vector3(4, 0, 3), new Vector3(5, 0, 0), new Vector3(6, 0, 0),
        new Vector3(8, 0, 0), new Vector3(8, 0, 1), new Vector3(8, 0, 2), new Vector3(8, 0, 3), new Vector3(9, 0, 2), new Vector3(10, 0, 1), new Vector3(11, 0, 0), new Vector3(11, 0, 1), new Vector3(11, 0, 2), new Vector3(11, 0, 3),
        new Vector3(13, 0, 0), new Vector3(13, 0, 1), new Vector3(13, 0, 2), new Vector3(13, 0, 3), new Vector3(14, 0, 4), new Vector3(15, 0, 3), new Vector3(15, 0, 2), new Vector3(15, 0, 1),
        new Vector3(17, 0, 0), new Vector3(18, 0, 0), new Vector3(19, 0, 0), new Vector3(17, 0, 2), new Vector3(18, 0, 2), new Vector3(19, 0, 3), new Vector3(19, 0, 4), new Vector3(17, 0, 4), new Vector3(18, 0, 4),
        new Vector3(21, 0, 0), new Vector3(21, 0, 1), new Vector3(21, 0, 2), new Vector3(21, 0, 3), new Vector3(21, 0, 4),
        new Vector3(23, 0, 0), new Vector3(23, 0, 1), new Vector3(23, 0, 2), new Vector3(23, 0, 3), new Vector3(24, 0, 2), new Vector3(25, 0, 1), new Vector3(26, 0, 0), new Vector3(26, 0, 1), new Vector3(26, 0, 2), new Vector3(26, 0, 3),
    };

    void Start()
    {
        instances = new GameObject[gridWidth * gridHeight];
        targetPositions = new Vector3[instances.Length];

        for (int z = 0; z < gridHeight; z++)
        {
            for (int x = 0; x < gridWidth; x++)
            {
                Vector3 startPos = transform.position + new Vector3(x * spacing, 0, z * spacing);
                // Row-major index: with gridWidth 40, cell x 3, z 2 gives 3 + 2 * 40 = 83.
                int idx = x + z * gridWidth;

                instances[idx] = Instantiate(lightPrefab, startPos, Quaternion.identity, transform);
            }
        }

        // Assign target positions
        for (int i = 0; i < instances.Length; i++)
        {
            // The modulo wraps around the 58 points: with the default 1000 copies, index 58 reuses
            // point 0, so the first 14 points get 18 copies each and the rest get 17.
            Vector3 pointFromWord = AlmaSimPoints[i % AlmaSimPoints.Length];
            targetPositions[i] = transform.position + pointFromWord * spacing;
        }

        // Start coalescing later
        StartCoroutine(MoveToText());
    }

    System.Collections.IEnumerator MoveToText()
    {
        yield return new WaitForSeconds(delayBeforeMove);

        float elapsed = 0f;
        // Starting positions are captured only after the delay, so each copy moves from wherever
        // it is at that moment.
        Vector3[] startPositions = new Vector3[instances.Length];
        for (int i = 0; i < instances.Length; i++)
            startPositions[i] = instances[i].transform.position;

        while (elapsed < moveDuration)
        {
            elapsed += Time.deltaTime;
            // SmoothStep eases in and out and clamps its input, so when elapsed overshoots
            // moveDuration on the last frame t stays at 1.
            float t = Mathf.SmoothStep(0f, 1f, elapsed / moveDuration);

            for (int i = 0; i < instances.Length; i++)
            {
                instances[i].transform.position = Vector3.Lerp(startPositions[i], targetPositions[i], t);
            }

            // Yielding null resumes the loop on the next frame, so elapsed grows by each frame's
            // real duration.
            yield return null;
        }

        // Snap to exact final positions
        for (int i = 0; i < instances.Length; i++)
            instances[i].transform.position = targetPositions[i];
    }
}
