using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Used to let the ball attract certain game objects.
/// </summary>
[AddComponentMenu("PlayfieldComponents/Move/Attractor")]
public class Attractor : PlayfieldComponent
{
    /// <summary>
    /// Used to determine who goes towards this attractor and who flees
    /// </summary>
    public Polarity polarity;

    /// <summary>
    /// How strong the attraction is - as seen in F = 1/(d^2)
    /// </summary>
    public float attractionStrength = 5f;

    /// <summary>
    /// The maximum range of attraction.
    /// </summary>
    public float attractionRange = 1f;

    /// <summary>
    /// If this attractor is affected by other attractors
    /// </summary>
    public bool isMovableByAttractionForce;

    #region Properties

    private Hashtable attractorHash;
    private List<string> attractorList;
    private bool isRecovering;
    private Vector3 announcedPosition;
    #endregion

    #region Structs
    internal struct AttractorState
    {
        public string name;
        public Polarity polarity;
        public float attractionStrength;
        public float attractionRange;
        public Vector3 position;

        /// <summary>
        /// Fields are read in the order SendUpdateMessage writes them: name, polarity, range,
        /// strength, position. Note range comes before strength.
        /// </summary>
        public AttractorState(MessageData[] data)
        {
            name = data[0].Read<string>();
            polarity = (Polarity)data[1].Read<int>();
            attractionRange = data[2].Read<float>();
            attractionStrength = data[3].Read<float>();
            position = data[4].Read<Vector3>();
        }
    }
    #endregion

    #region Enums
    /// <summary>
    /// Determines if the attractor is like gravity or antigravity
    /// </summary>
    public enum Polarity
    {
        Positive,
        Negative,
    }
    #endregion


    ///<summary>
    /// Initializes the attractor by pushing
    /// itself to the level if it exists
    ///</summary>
    void Start()
    {
        base.Start();
        // initialize
        attractorHash = new Hashtable();
        attractorList = new List<string>();

        Subscribe(name, "EnemyDidStartRecovery", new Callback(StartRecovery));
        Subscribe(name, "EnemyDidRecover", new Callback(StopRecovery));

        Subscribe("Level", "AttractorDidWakeUp", new SubscriptionCallback(AttractorListener));
        Subscribe("Level", "AttractorChanged", new SubscriptionCallback(AttractorListener));

        SendUpdateMessage("Level", "AttractorDidWakeUp");
    }

    /// <summary>
    /// Stops this object - so it can recover
    /// </summary>
    void StartRecovery()
    {
        isRecovering = true;
    }

    /// <summary>
    /// Continues moving this object
    /// </summary>
    void StopRecovery()
    {
        isRecovering = false;
    }

    /// <summary>
    /// Range is measured against the other attractor's range, not this one's, so each side decides
    /// how far its own pull reaches.
    /// </summary>
    bool InRangeOfAttractor(AttractorState other, out float distance)
    {
        float dist = Vector3.Distance(ourTransform.position, other.position);
        distance = dist;
        return dist <= other.attractionRange;
    }

    bool InRangeOfAttractor(AttractorState other)
    {
        float dist;
        return InRangeOfAttractor(other, out dist);
    }

    void SendUpdateMessage(string domain, string messageName)
    {
        // The argument order here must match the reads in the AttractorState constructor.
        announcedPosition = ourTransform.position;
        SendMessage(domain, messageName, name, (int)polarity, attractionRange, attractionStrength, ourTransform.position);
    }

    /// <summary>
    /// Entries are keyed by sender name, so a repeat message from the same attractor overwrites its
    /// stored state rather than adding a second entry.
    /// </summary>
    void AttractorListener(Subscription sub)
    {
        AttractorState state = new AttractorState(sub.data);

        // ignore attractors that are me!
        if (state.name == name)
            return;

        // one that wakes up after us has not heard our state yet
        if (sub.message == "AttractorDidWakeUp")
            SendUpdateMessage("Level", "AttractorChanged");

        // States out of range are stored too, since either side may move into range later;
        // Update rechecks the range before applying any force.
        if (!attractorHash.ContainsKey(state.name))
            attractorHash.Add(state.name, state);
        else
            attractorHash[state.name] = state;
    }

    void Update()
    {
        // moved by something other than attraction (what it sits on, a mover)
        if (ourTransform.position != announcedPosition)
            SendUpdateMessage("Level", "AttractorChanged");

        if (isRecovering)
            return;

        if (attractorHash.Count > 0 && isMovableByAttractionForce)
        {
            foreach (string key in attractorHash.Keys)
            {
                AttractorState state = (AttractorState)attractorHash[key];

                float dist;
                if (InRangeOfAttractor(state, out dist))
                {
                    Vector3 dir = (state.position - ourTransform.position).normalized;

                    // Below a distance of 3 no force is applied, which keeps 1/d^2 from growing
                    // without bound as the distance nears zero.
                    if (dist > 3)
                    {
                        // Example: strength 5 at distance 4 gives 5 / 16, about 0.31 units per
                        // second.
                        dir *= state.attractionStrength / (dist * dist);
                        // Matching polarities repel and differing ones attract.
                        if (state.polarity == polarity)
                            dir = -dir;

                        ourTransform.position += dir * Time.deltaTime;

                        // send out the message that we changed position
                        SendUpdateMessage("Level", "AttractorChanged");
                    }
                }
            }
        }
    }
}
