/*
 * Tags a road segment object with its connection's id, which ConnectionView sets.
 */
using UnityEngine;

public class SegmentView : MonoBehaviour {

    public int connectionID;
}
