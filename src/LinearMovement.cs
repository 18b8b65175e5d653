using UnityEngine;

/// <summary>
/// Moves this object around linearly, reflecting it when it hits an obstacle.
/// </summary>
[AddComponentMenu("PlayfieldComponents/Move/MoveLinearly")]
class LinearMovement : PlayfieldComponent
{
    #region Properties

    public RandomLinearDirectionType randomDirectionType;
    private Vector3 direction;

    /// <summary>
    /// The direction at which this object should be moved.
    /// </summary>
    public Vector3 initialDirection = Vector3.zero;
    /// <summary>
    /// If true, a random direction overrides the initial direction.
    /// </summary>
    public bool randomizeDirection = true;
    /// <summary>
    /// The speed at which this object moves.
    /// </summary>
    public float speed = 1f;

    #endregion

    #region Enums

    /// <summary>
    /// Describes the randomization of initial directions for the object.
    /// </summary>
    public enum RandomLinearDirectionType
    {
        AllRandom,
        XOnly,
        YOnly,
        CornersOnly
    }

    #endregion

    ///<summary>
    /// Sets up the direction of movement, randomizing it if needed.
    ///</summary>
    void Start()
    {
        base.Start();
        //see if we should randomize the direction.
        if (randomizeDirection)
        {

            switch (randomDirectionType)
            {
                case RandomLinearDirectionType.AllRandom:
                    // A random vector inside the sphere with z dropped, so movement stays on the
                    // XY plane; normalized below.
                    initialDirection = Random.insideUnitSphere;
                    initialDirection.z = 0f;
                    break;
                case RandomLinearDirectionType.XOnly:
                    // Only x is set, so any y or z in initialDirection is kept.
                    initialDirection.x = Random.Range(-0.5f, 0.5f);
                    break;
                case RandomLinearDirectionType.YOnly:
                    initialDirection.y = Random.Range(-0.5f, 0.5f);
                    break;
                case RandomLinearDirectionType.CornersOnly:
                    // Gives one of four diagonals, each at 45 degrees once normalized.
                    initialDirection.x = 0.5f * RandomUtils.RandomSign();
                    initialDirection.y = 0.5f * RandomUtils.RandomSign();
                    break;
            }
        }

        direction = initialDirection;

        // A zero initialDirection stays zero after normalizing, so the object never moves.
        direction = direction.normalized;
    }

    void Update()
    {
        RaycastHit hit;
        float magnitude = speed * Time.deltaTime;

        // Casts only as far as this frame's step, so it bounces just before an obstacle would be
        // passed.
        if (Physics.Raycast(ourTransform.position, direction, out hit, magnitude))
        {
            // Reflecting about the negated normal gives the same result as the normal itself,
            // since reflection is symmetric in the normal's sign.
            direction = Vector3.Reflect(direction, -hit.normal);
        }

        ourTransform.position += direction * speed * Time.deltaTime;
    }
}
