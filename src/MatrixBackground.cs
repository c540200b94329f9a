/*
 * Scatters lightCount copies of lightPrefab at random over the area covered by this object's
 * MeshRenderer bounds and keeps them wandering on axis-aligned paths. Each light has its own
 * direction and turn timer, stored in arrays that share its index. Update counts each timer down,
 * picks a new compass direction when it runs out, moves the light, and wraps it to the opposite
 * edge when it leaves the area.
 */
using UnityEngine;

public class MatrixBackground : MonoBehaviour
{
    public GameObject lightPrefab;
    public int lightCount = 50;
    public float speed = 3f;
    public float turnInterval = 1.5f;

    GameObject[] lights;
    Vector3[] directions;
    float[] turnTimers;
    Vector3 planeSize;

    void Start()
    {
        MeshRenderer renderer = GetComponent<MeshRenderer>();
        // The world-space bounds size gives the area's width and depth, which the code treats as
        // centred on transform.position.
        planeSize = renderer.bounds.size;

        lights = new GameObject[lightCount];
        directions = new Vector3[lightCount];
        turnTimers = new float[lightCount];

        for (int i = 0; i < lightCount; i++)
        {
            Vector3 startPos = new Vector3(
                transform.position.x + Random.Range(-planeSize.x / 2f, planeSize.x / 2f),
                transform.position.y + 0.01f,
                transform.position.z + Random.Range(-planeSize.z / 2f, planeSize.z / 2f)
            );

            lights[i] = Instantiate(lightPrefab, startPos, Quaternion.identity, transform);

            // Start moving toward +Z (north)
            directions[i] = Vector3.forward;
            // Random first timers spread the first turns over one interval, so the lights do not
            // all turn together.
            turnTimers[i] = Random.Range(0f, turnInterval); // Randomize turning
        }
    }

    void Update()
    {
        for (int i = 0; i < lightCount; i++)
        {
            // Update turning timer
            turnTimers[i] -= Time.deltaTime;
            if (turnTimers[i] <= 0f)
            {
                // Choose new direction
                int choice = Random.Range(0, 4);
                // Random.Range with integers excludes the upper bound, so choice is 0 to 3; the
                // new direction may equal the old one.
                switch (choice)
                {
                    case 0:
                        directions[i] = Vector3.forward;
                        break; // North (+Z)
                    case 1:
                        directions[i] = Vector3.right;
                        break; // East (+X)
                    case 2:
                        directions[i] = Vector3.back;
                        break; // South (-Z)
                    case 3:
                        directions[i] = Vector3.left;
                        break; // West (-X)
                }

                turnTimers[i] = turnInterval; // Reset turn timer
            }

            // Move light
            lights[i].transform.position += directions[i] * speed * Time.deltaTime;

            // Wrap position within plane
            Vector3 pos = lights[i].transform.position - transform.position;

            // Wrapping example: with a width of 10, a light reaching x 5.02 from the centre jumps
            // to x -5, the opposite edge.
            if (pos.x > planeSize.x / 2f)
                pos.x = -planeSize.x / 2f;
            else if (pos.x < -planeSize.x / 2f)
                pos.x = planeSize.x / 2f;

            if (pos.z > planeSize.z / 2f)
                pos.z = -planeSize.z / 2f;
            else if (pos.z < -planeSize.z / 2f)
                pos.z = planeSize.z / 2f;

            lights[i].transform.position = transform.position + pos;
        }
    }
}
