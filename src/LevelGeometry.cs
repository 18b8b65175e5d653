/*
 * Holds block data for a level: rows of entries, each with a value, a shape type and an optional
 * game object. It also holds block collections to choose from, a parent and offset, a target, a
 * drawing-mode flag, and a map from shape type to game object.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelGeometry : GameScript {
    //public
    public GameObject[] blocks_container;
    /// <summary>
    /// Starts as three empty slots, which values set in the inspector can replace.
    /// </summary>
    public GameObject[] blockCollections = new GameObject[3];
    
    public int selectedBlockCollection;

    public GameObject blocks_parent;
    public Vector3 offset;
    public Transform target;

    public bool isDrawingMode;

    [System.Serializable]
    public class Row {
        public List<Entry> entries = new List<Entry>();
    }

    [System.Serializable]
    public class Entry {
        /// <summary>
        /// Names fall into groups: T-pieces, corners, cross, caps, straight runs, then solid_
        /// variants.
        /// </summary>
        public enum Type {
            None,

            tup,
            tdown,
            tleft,
            tright,

            topleft,
            topright,
            bottomleft,
            bottomright,

            cross,

            topcap,
            bottomcap,
            leftcap,
            rightcap,

            hor,
            ver,

            solid_tup,
            solid_tdown,

            solid_tleft,
            solid_tright,

            solid_bottomleft,
            solid_bottommid,
            solid_bottomright,

            solid_leftmid,
            solid_mid,
            solid_rightmid,

            solid_topleft,
            solid_topmid,
            solid_topright,

            solid_ibottomleft,
            solid_ibottomright,

            solid_itopleft,
            solid_itopright
        }

        public int value;
        /// <summary>
        /// New entries default to hor, not None.
        /// </summary>
        public Type type = Type.hor;

        public GameObject gameObject;
    }

    [SerializeField]
    public List<Row> rows = new List<Row>();

    [SerializeField]
    public Dictionary<Entry.Type, GameObject> blocks = new Dictionary<Entry.Type, GameObject>();
}
