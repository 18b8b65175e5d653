/*
 * Draws 3D vector lines requested by messages. DrawLine adds a fixed segment between two given
 * points. DrawLineBB adds a segment whose ends follow the Position values of two named BlackBoard
 * boards. Update redraws every stored line each frame, first refreshing the endpoints of the
 * BlackBoard-linked lines. Game/Reset destroys all line meshes and objects and empties both lists.
 */
using UnityEngine;

using System.Collections.Generic;

public class LineRenderer : GameScript
{
    /// <summary>
    /// Pairs a VectorLine with the two BlackBoard board names whose Position fields give its
    /// endpoints.
    /// </summary>
    struct BBLine
    {
        public string from;
        public string to;
        public VectorLine line;
    }

    /// <summary>
    /// A capacity of 1000 only presizes the lists; more lines can still be added.
    /// </summary>
    private List<VectorLine> lines = new List<VectorLine>(1000);
    private List<BBLine> linesBB = new List<BBLine>(1000);

    public Material chainMaterial;
    public Material railMaterial;
    public Material wireMaterial;
    public Material ropeMaterial;

    private void Start()
    {
        base.Start();

        this.Subscribe("LineRenderer", "DrawLine", this.DrawLine);
        this.Subscribe("LineRenderer", "DrawLineBB", this.DrawLineBB);
        this.Subscribe("Game", "Reset", this.Reset);
    }

    private void Update()
    {
        foreach (VectorLine line in this.lines)
        {
            Vector.DrawLine3D(line);
        }

        foreach (BBLine linebb in this.linesBB)
        {
            Vector3 point1 = BlackBoard.Read<Vector3>(linebb.from, "Position");
            Vector3 point2 = BlackBoard.Read<Vector3>(linebb.to, "Position");

            // Endpoints are re-read every frame so the line follows both boards; texture scale 35
            // is set again after the points change.
            linebb.line.points3[0] = point1;
            linebb.line.points3[1] = point2;
            Vector.SetTextureScale(linebb.line, 35);

            Vector.DrawLine3D(linebb.line);
        }
    }

    private void DrawLine(Subscription subscription)
    {
        Vector3 one = subscription.data[0].Read<Vector3>();
        Vector3 other = subscription.data[1].Read<Vector3>();

        // Data order is start point, end point, LineMaterial, width; a LineMaterial other than the
        // four handled values yields a null material.
        LineMaterial material = subscription.data[2].Read<LineMaterial>();
        Material realmaterial = 
            (material == LineMaterial.Chain) ? this.chainMaterial :
            (material == LineMaterial.Rail) ? this.railMaterial :
            (material == LineMaterial.Wire) ? this.wireMaterial :
            (material == LineMaterial.Rope) ? this.ropeMaterial :
            null;
        float width = subscription.data[3].Read<float>();

        VectorLine line = new VectorLine(
            "VectorLine",
            new Vector3[] { one, other },
            realmaterial,
            width);

        Vector.SetTextureScale(line, 45);

        this.lines.Add(line);
    }

    private void DrawLineBB(Subscription subscription)
    {
        BBLine newLineBB = new BBLine();
        // Data indices 0 and 1 are board names. The width is fixed at 0.1, and both points stay at
        // zero until the first Update fills them.
        newLineBB.from = subscription.data[0].Read<string>();
        newLineBB.to = subscription.data[1].Read<string>();

        LineMaterial material = subscription.data[2].Read<LineMaterial>();
        Material realmaterial =
            (material == LineMaterial.Chain) ? this.chainMaterial :
            (material == LineMaterial.Rail) ? this.railMaterial :
            (material == LineMaterial.Wire) ? this.wireMaterial :
            (material == LineMaterial.Rope) ? this.ropeMaterial :
            null;

        newLineBB.line = new VectorLine(
            "VectorLine",
            new Vector3[] { Vector3.zero, Vector3.zero },
            realmaterial,
            0.1f);

        this.linesBB.Add(newLineBB);
    }

    private void Reset()
    {
        // Each line's meshes and vectorObject are destroyed before the lists are cleared, so no
        // drawn geometry outlives the reset.
        foreach (VectorLine line in this.lines)
        {
            line.DestroyMeshes();
            DestroyImmediate(line.vectorObject);
        }
        foreach (BBLine linebb in this.linesBB)
        {
            linebb.line.DestroyMeshes();
            DestroyImmediate(linebb.line.vectorObject);
        }

        this.lines.Clear();
        this.linesBB.Clear();
    }
}
