using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps one Rope per RopeThrownTo event, drawing each from its source to its target and dropping
/// it on release or on a game Reset.
/// </summary>
public class RopeRenderer : GameScript {

    public Material material;
    private List<Rope> ropes = new List<Rope>();

    private void Start() {

        // Base script initialization
        base.Start();

        // Subscriptions
        Subscribe("Rope", "RopeThrownTo", RopeThrown);
        Subscribe("Game", "Reset", Reset);

        // Debug, create and release a rope for the player
        Timer.Add(0.00f, new Publisher("Rope", "RopeThrownTo", "Player", "Player"));
        Timer.Add(0.10f, new Publisher("Player", "RopeConnectionSourceDidRelease", "Player", "Player"));
    }

    /// <summary>
    /// Runs in LateUpdate so ropes read positions after this frame's movement, and commits the
    /// blackboard first so those reads see the latest values.
    /// </summary>
    void LateUpdate() {

        // Commit blackboard values
        BlackBoard.Commit();

        // Update
        for (int i=0; i<ropes.Count; i++) {
            // A rope returns false once destroyed. Removing it shifts later items down without
            // decrementing i, so the next rope is skipped this frame and updated on the following
            // one.
            if (!ropes[i].Update()) {
                ropes.Remove(ropes[i]);
            }
        }
    }

    /// <summary>
    /// Expects data[0] as the source name and data[1] as the target name. Each throw creates a
    /// separate rope even for a repeated pair.
    /// </summary>
    private void RopeThrown(Subscription subscription) {

        // Fetch parameters
        string source        = subscription.data[0].Read<string>( );
        string target        = subscription.data[1].Read<string>( );

        // Create new rope instance 
        Rope rope = new Rope(source, target, material);

        // Listen to rope release events to destroy the rope renderers
        Subscribe(source, "RopeConnectionSourceDidRelease", rope.Destroy);

        // Save rope object
        ropes.Add(rope);
    }

    /// <summary>
    /// Destroys the splines directly but leaves isDestroyed unset. Clearing the list is what stops
    /// further updates.
    /// </summary>
    private void Reset() {

        // Destroy all rope splines
        foreach( Rope rope in ropes ) {
            rope.spline.Destroy( );
        }

        // Clear all ropes
        ropes.Clear( );
    }

    protected class Rope {

        private string source;
        private string target;

        public Spline spline;

        /// <summary>
        /// The two nodes use different bow factors (0.2 and 0.1) and split into lower and upper
        /// behaviour. The 7.99 passed here is never used, because Update takes maxDistance as a
        /// parameter.
        /// </summary>
        private Node node1 = new Node(0.2f, 7.99f, false);
        private Node node2 = new Node(0.1f, 7.99f, true);

        private Vector3 start;
        private Vector3 end;
        private Vector3 playerPosition;

        private float maxDistance;

        private bool isDestroyed;


        public Rope(string source, string target, Material material) {

            // Assign source and target
            this.source = source;
            this.target = target;

            // Init spline
            spline = new Spline(source, material);
        }

        /// <summary>
        /// Returns false once the rope has been released so the owner can drop it. Otherwise it
        /// recomputes and redraws every frame.
        /// </summary>
        public bool Update() {

            // Check for destroyed
            if( isDestroyed ) { return false; }

            // Update subdivisions
            UpdateNodes();

            // Return true
            return true;
        }

        private void UpdateNodes() {

            // Load start and end position
            start = BlackBoard.Read<Vector3>(source, "Position");
            end   = BlackBoard.Read<Vector3>(target, "Position");
            // The nodes are only moved while the rope is shorter than its maximum. Past that they
            // keep their last positions, while start and end keep following the endpoints.
            maxDistance = BlackBoard.Read<float>(source, "RopeMaxDistance");

            // Check for knot
            if( Vector3.Distance(start, end) < maxDistance ) {

                // Update nodes
                node1.Update(start, end, maxDistance);
                node2.Update(start, end, maxDistance);
            }

            // Render spline
            spline.Draw( start, node1.position, node2.position, end );
        }

        /// <summary>
        /// All ropes from the same source share a subscription to the source's release event. This
        /// check ensures that only the rope whose target matches data[0] is torn down.
        /// </summary>
        public void Destroy(Subscription subscription) {

            // Check for correct target
            if( target != subscription.data[0].Read<string>() ) { return; }

            // Destroy rope line
            spline.Destroy( );

            // Mark object for deletion
            isDestroyed = true;
        }

        /// <summary>
        /// One control point of the rope curve. It bows sideways by how much slack remains and
        /// flips its bow direction near full extension to fake a swing.
        /// </summary>
        protected class Node {

            public Vector3 position;
            private float currentDelta;
            private float previousDelta;

            private float currentDistance;
            private float previousDistance;

            private float currentStartPosition;
            private float previousStartPosition;

            private float currentStartDelta;
            private float previousStartDelta;

            private float currentDirection = 1;

            private float lengthModifier;
            private float maxDistance;

            private bool isStretched;
            private bool isUpper;

            public Node(float lengthModifier, float maxDistance, bool isUpper) {
                this.lengthModifier = lengthModifier;
                this.maxDistance = maxDistance;
                this.isUpper = isUpper;
            }

            public void Update(Vector3 start, Vector3 end, float maxDistance) {

                position = start;

                // Calculate current distance to see if we need to change direction
                currentStartPosition = start.x;
                currentDistance = Vector3.Distance(start, end);
                currentDelta    = currentDistance - previousDistance;
                isStretched     = currentDistance > maxDistance + 0.2f;
                // Averages the new horizontal step of the start point with the previous average,
                // which smooths jitter. For example, a step of 0.04 with a previous value of 0.02
                // gives 0.03.
                currentStartDelta = (currentStartPosition - previousStartPosition + previousStartDelta) / 2.0f;

                // Check if knot is close to end
                if( currentDistance > maxDistance - 0.2f ) {

                    // Check previous delta change for lower ropes
                    if( ( !isUpper ) && previousDelta > 0.00f && currentDelta < 0.00f && currentDelta < -0.01f ) {
                        currentDirection = (currentDirection == 1) ? -1 : 1;
                    }

                    // Only check for sudden change of direction in case of non stretched upper ropes
                    if( ( isUpper ) && currentStartDelta > 0.01f ) {
                        // The upper node's check only passes for a positive delta, so this always
                        // sets direction to -1.
                        currentDirection = (currentStartDelta > 0) ? -1 : 1;
                    }
                }

                // Update gloabl vars
                previousStartDelta = currentStartDelta;
                previousStartPosition = currentStartPosition;
                previousDelta = currentDelta;
                previousDistance = currentDistance;

                // Normalize distance so the rope gets thinner the closer it is to the max
                currentDistance = Mathf.Clamp(currentDistance, 0.00f, maxDistance);
                // Turns the distance into remaining slack. With max 8 and distance 5 the slack is
                // 3. At or beyond max it is 0, so the rope is straight.
                currentDistance = (maxDistance - currentDistance);
        
                // Base position
                if( !isUpper ) { 
                    position = start + ((end-start)*0.45f);
                } else {
                    position = start + ((end-start)*0.65f);
                }

                // Transposed position for half distance
                if( currentDistance > 0.0f ) {
                    // The cross product with forward gives the in-plane perpendicular. It scales
                    // with both rope length and slack, so a longer, looser rope sags further.
                    position += Vector3.Cross(end-start, Vector3.forward) * currentDistance * lengthModifier * currentDirection;
                }

                // Upper node position anchor when stretched first
                if( (!isUpper) && currentDistance < 0.3f && !isStretched ) {
                    // When the rope is nearly taut but not over-stretched, the lower node leans
                    // opposite the smoothed horizontal motion of the start point.
                    position += Vector3.Cross(end-start, Vector3.forward) * -currentStartDelta * 0.10f;
                }
            }
        }

        public class Spline {

            private Vector3     position;
            private Vector3[]   vectorLineNodes;
            private VectorLine  line;
            private string      name;
            private int         betweenNodeCount = 11;

            public Spline(string name, Material material) {

                // Save name
                this.name = name;

                // Allocate vector nodes: the spline's 5 segments of 3 points fill all 15
                vectorLineNodes = new Vector3[betweenNodeCount + 4];

                // Create vector line
                line = new VectorLine("RopeRendererLine", vectorLineNodes, material, 0.20f, LineType.Continuous, Joins.Weld);

                // Configure vector line
                Vector.SetTextureScale(line, 40.0f);
                Vector.SetCamera(CameraClearFlags.Nothing);
            }

            public void Destroy() {

                // Destroy line object
                if( line != null ) {
                    line.DestroyMeshes( );
                    Vector.DestroyLine(ref line);
                }
            }

            /// <summary>
            /// Ropes shorter than 3 units are curved through the nodes. Longer ones are drawn
            /// straight, so the node positions only matter up close.
            /// </summary>
            public void Draw(Vector3 start, Vector3 node1, Vector3 node2, Vector3 end) {

                // Tests or Debugs
                if( line == null ) { return; }

                // Calculate Nodes
                if( Vector3.Distance(start, end) < 3.0f ) {
                    Interpolate.Spline( (Vector2)start, (Vector2)node1, (Vector2)node2, (Vector2)end, 3, ref vectorLineNodes );
                } else {
                    Interpolate.Linear( (Vector2)start, (Vector2)end, ref vectorLineNodes );
                }

                // Normal
                BlackBoard.Write( name, "RopeNormal", vectorLineNodes[vectorLineNodes.Length / 2] - vectorLineNodes[vectorLineNodes.Length-1]);

                // Remove all Nodes that are too near to the target end
                float hookLength = BlackBoard.Read<float>(name, "HookLength");

                // Starts at 1 because each point too close to the end collapses onto its
                // predecessor. This leaves room for the hook without reshaping the line.
                for( int i=1; i<line.points3.Length; i++ ) {

                    // Calculate distance to end
                    float distanceToEnd = Vector3.Distance(line.points3[i], end);

                    // Check for distance
                    if( distanceToEnd < hookLength ) {
                        line.points3[i] = line.points3[i-1];
                    }
                }

                // Fixx end of vector
                line.points3[line.points3.Length-1] = end + ((start - end).normalized * hookLength);

                // Update texture scale
                Vector.SetTextureScale(line, 40.0f);

                // Draw 3D line
                Vector.DrawLine3D(line);
            }
        }
    }
}
