/*
 * Moves the object point by point along a list of points. In the editor the points come from the
 * path's children, which are rebuilt on each gizmo draw. Start shifts the points and subscribes to
 * the activation, rope and recovery messages. After that, Update moves toward the node that
 * GetTargetNode picks. GetTargetNode works from previousNode, the last node reached, and advances
 * it only once the object stands exactly on its target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Move the specified object along a path defined by a line renderer.
/// </summary>
[AddComponentMenu("PlayfieldComponents/Move/MoveAlongPath")]
public class MoveAlongPath : PlayfieldComponent
{
    #region Enums

    /// <summary>
    /// Determines how the object moves along the specified path.
    /// </summary>
    public enum WrapMode
    {
        Once,
        Loop,
        PingPong,
        LoopFromFirst
    }

    public enum On
    {
        Start,
        Roped,
        Message
    }

    public enum MoveMode
    {
        Auto,
        Roped,
        ReturnToStart
    }
    #endregion

    #region Properties

    public On on;
    public WrapMode wrapMode;
    public MoveMode moveMode;

    public Transform path;

    public float speed;

    [HideInInspector]
    public List<Vector3> points = new List<Vector3>();

    public int startingNode;

    public bool drawPath = true;

    public float lineWidth = 0.1f;

    VectorLine[] vectorLines;
    public LineMaterial lineMaterial;

    bool isActive = true;

    private int previousNode;
    private int targetNode;
    int sign = 1;

    bool isRecovering;
    bool isRoped;
    #endregion

    static bool isLevelsGenerated = true;

    [SubscriptionDocumentation("", "", "", "EnemyDidRecover", new string[] { })]
    [SubscriptionDocumentation("", "", "", "EnemyDidStartRecovery", new string[] { })]
    [SubscriptionDocumentation("", "", "", "Activate", new string[] { })]
    IEnumerator Start()
    {
        base.Start();

        Subscribe(name, "EnemyDidStartRecovery", new Callback(StartRecovery));
        Subscribe(name, "EnemyDidRecover", new Callback(StopRecovery));

        Subscribe(name, "RopeDidHit", new SubscriptionCallback(Activate));
        Subscribe(name, "RopeDidRelease", new SubscriptionCallback(Deactivate));
        
        Subscribe(name, "Activate", new SubscriptionCallback(Activate));
        
        // Only On.Start moves at once. The other modes wait for Activate.
        isActive = on == On.Start;

        float closest = float.MaxValue;
        for (int i = 0; i < points.Count; i++)
        {
            // While isLevelsGenerated holds, each point is shifted by the world position minus the
            // local position.
            if (isLevelsGenerated)
                points[i] += ourTransform.position - ourTransform.localPosition;
            float dist = Vector3.Distance(transform.position, points[i]);
            if (dist < closest)
            {
                closest = dist;
                previousNode = i;
            }
        }

        previousNode = startingNode;

        // The path lines are drawn one frame after the points are shifted. Each line links two
        // neighbouring points, so n points give n - 1 lines.
        yield return null;


        if (drawPath)
        {
            for (int i = 0; i < points.Count - 1; i++)
            {
                SendMessage("LineRenderer", "DrawLine", points[i], points[i + 1], lineMaterial, lineWidth);
            }
        }
    }
    void StartRecovery()
    {
        isRecovering = true;
    }

    void StopRecovery()
    {
        isRecovering = false;
    }
    
    void Update()
    {
        if (!isActive)
            return;
        if (isRecovering)
            return;

        // With no points there is nothing to move toward.
        if (points == null || points.Count == 0)
            return;

        int node = GetTargetNode();

        transform.position = Vector3.MoveTowards(transform.position, points[node], speed * Time.deltaTime);
    }

    int GetTargetNode()
    {
        targetNode = previousNode;

        if (wrapMode == WrapMode.Loop)
        {
            // With 4 points, previous node 3 gives 4, which wraps to 0.
            targetNode++;
            if (targetNode >= points.Count || targetNode <= -1)
                targetNode = 0;
        }
        else if (wrapMode == WrapMode.Once)
        {
            // Once the last node is reached, the target stays there and the object stops.
            targetNode = Mathf.Clamp(targetNode + 1, 0, points.Count - 1);
        }
        else if (wrapMode == WrapMode.PingPong)
        {
            // The sign flips when the next step would leave the list. With 3 points, previous node
            // 2 and sign 1, the sign becomes -1 and the target is 1.
            if (targetNode + sign == points.Count || targetNode + sign == -1)
                sign *= -1;
            targetNode += sign;
        }
        else if (wrapMode == WrapMode.LoopFromFirst)
        {
            targetNode++;
            if (targetNode >= points.Count || targetNode <= -1)
            {
                // Past the end, the object jumps back to the starting node and heads for the node
                // after it.
                targetNode = startingNode + 1;
                previousNode = startingNode;
                transform.position = points[startingNode];
            }
        }


        // When not roped, the target is held at previousNode. Each arrival lowers previousNode by
        // one, so the object walks back to node 0 and stays there.
        if (moveMode == MoveMode.ReturnToStart && !isRoped)
        {
            if (targetNode > 0 && targetNode > previousNode)
            {
                targetNode = previousNode;
            }
            if (wrapMode == WrapMode.Loop && targetNode == 0 && previousNode != 0)
            {
                targetNode = previousNode;
            }
            targetNode = Mathf.Clamp(targetNode, 0, points.Count - 1);
            if (ourTransform.position == points[targetNode])
                previousNode = Mathf.Clamp(previousNode - 1, 0, points.Count - 1);

            return targetNode;
        }

        // Reaching the target makes it the base for the next call, which moves on.
        if( ourTransform.position == points[targetNode]) 
            previousNode = targetNode;
        return targetNode;
    }

    void OnDrawGizmos()
    {
        GetPointsFromPath();

        Gizmos.color = Color.green;
        if (points.Count > startingNode)
        {
            Gizmos.DrawLine(transform.position, points[startingNode]);
        }

        Gizmos.color = Color.red;
        for (int i = 1; i < points.Count; i++)
        {
            Vector3 left = points[i - 1];
            Vector3 right = points[i];
            Gizmos.DrawLine(left, right);
        }
    }

    void GetPointsFromPath()
    {
        if (path == null)
            return;
        points.Clear();
        int count = path.GetChildCount();
        for (int i = 0; i < count; i++)
        {
            points.Add(path.GetChild(i).position);
        }
    }

    void Activate(Subscription subscription)
    {
        // With On.Start and Auto the object is already moving, so activation is ignored.
        if (on == On.Start && moveMode == MoveMode.Auto)
            return;
        if (on == On.Message && subscription.message != "Activate")
            return;
        else if (on == On.Roped && subscription.message != "RopeDidHit")
            return;

        if (on == On.Roped)
            isRoped = true;

        // A rope hit lets ReturnToStart move forward until the rope is released.
        if (moveMode == MoveMode.ReturnToStart)
        {
            isRoped = true;
        }

        isActive = true;
    }

    void Deactivate(Subscription subscription)
    {
        isRoped = false;
        // Releasing the rope sends a ReturnToStart object back. A Roped object stops in place.
        if (moveMode == MoveMode.Roped)
        {
            isActive = false;
        }
    }
}
