/*
 * Draws a road as a row of flat sprites, one per segment of the assigned Connection. Each frame it
 * makes sure the connection is initialised and rebuilds the whole row when the sprite count
 * differs from the segment count. It then picks the road sprite and width from the first segment's
 * move capacity. SetConnection must be called before the first Update.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// View representation of a Connection in the game.
/// </summary>
public class ConnectionView : MonoBehaviour
{
    // ##########################################################################
    // ATTRIBUTES
    // ##########################################################################

    #region Attributes

    private Connection con;

    [SerializeField]
    private List<SpriteRenderer> segmentSprites;

    [SerializeField]
    private SpriteRenderer segmentPrefab;

    [SerializeField]
    private Sprite[] roadSprites;

    [SerializeField]
    private Sprite[] roadActiveSprites;
    [SerializeField]
    private Sprite[] roadActiveEnemySprites;

    private int lastCapacity;

    private List<float> segmentDirection;
    #endregion

    // ##########################################################################
    // PUBLIC
    // ##########################################################################

    public void SetConnection(Connection con)
    {
        this.con = con;
    }

    #region UnityMethods

    public void Update()
    {
        // The connection is initialised on demand here, so its segment data exists before it is
        // read below.
        if (!con.IsInitialized())
        {
            con.InitConnection();
        }


        // A missing list or a count mismatch rebuilds every sprite. Otherwise the existing sprites
        // are reused.
        if (segmentSprites == null || segmentSprites.Count != con.Segments.Length)
        {
            Vector3 targetPos = con.StartPoint.Position.ToVector();
            Vector3 forward = con.DirectionVector.ToVector();
            Quaternion lookRotation = Quaternion.LookRotation(forward);

            transform.position = targetPos;
            transform.rotation = lookRotation;

            
            int count = con.Segments.Length;

            Vector3 eulers = lookRotation.eulerAngles;
            // Setting x to 90 lays each sprite flat on the ground while keeping the road's
            // heading.
            eulers.x = 90;

            // The sprites of an earlier segment count are removed before the new ones are built.
            if (segmentSprites != null)
            {
                segmentSprites.ForEach(old => Destroy(old.gameObject));
            }
            segmentSprites = new List<SpriteRenderer>();

            // The road length is split evenly across sprites in y scale, so length 6 over 3
            // segments gives 2 each.
            float size = con.Length.AsFloat() / count;
            for (int i = 0; i < count; i++)
            {

                

                GameObject segmentGO = GameObject.Instantiate(segmentPrefab.gameObject);
                segmentGO.GetComponent<SegmentView>().connectionID = con.ConnectionID;
                SpriteRenderer sprite = segmentGO.GetComponent<SpriteRenderer>();

                segmentGO.transform.position = con.Segments[i].Position;
                segmentGO.transform.rotation = Quaternion.Euler(eulers);

                sprite.sprite = roadSprites[0];

                Vector3 targetScale = sprite.gameObject.transform.localScale;
                targetScale.y = size;
                sprite.gameObject.transform.localScale = targetScale;

                // Passing true keeps the world position and rotation set above when the sprite is
                // parented.
                segmentGO.transform.SetParent(this.gameObject.transform, true);
               
                segmentSprites.Add(sprite);
            }
        }

        if (con.Segments != null && con.Segments.Length > 0)
        {


            // Capacity picks a sprite index, capped at the last sprite, and any excess widens the
            // road instead. With 4 sprites and MaxMoveStackSize 7: capacity 6, multiplier 1+6-4+1
            // = 4, capacity 3, and the width eases toward 0.125 + 4*0.125 = 0.625.
            int capacity = con.Segments[0].MaxMoveStackSize - 1;
            int multiplier = 1;
            if (capacity >= roadSprites.Length)
            {
                multiplier += capacity - roadSprites.Length + 1;
                capacity = roadSprites.Length - 1;
            }

            for (int i = 0, length = con.Segments.Length; i < length; i++)
            {


                SpriteRenderer sprite = segmentSprites[i];



                sprite.sprite = roadSprites[capacity];
                sprite.color = Color.white;
                Vector3 targetScale = sprite.gameObject.transform.localScale;

                // Width closes 10% of the gap per frame, scaled by Utils.TimeScale.
                targetScale.x = Mathf.Lerp(targetScale.x, 0.125f + multiplier * 0.125f, 0.1f * Utils.TimeScale);
                sprite.gameObject.transform.localScale = targetScale;

            }
        }
    }

    #endregion

    // ##########################################################################
    // PRIVATE
    // ##########################################################################
}
