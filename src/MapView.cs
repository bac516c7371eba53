/*
 * Builds the map's visuals once the game map is ready, then animates every unit each frame. Update
 * keeps calling InitMap until it succeeds. InitMap spawns a ConnectionView per connection, swaps
 * each child City's children for a CityView with a sphere collider, then hides the loading screen.
 * After that, UpdateUnits walks every segment and city stack, creating unit views on demand and
 * easing them toward slots around the stack's position. Reinitialize destroys the connection views
 * and clears the flag, so the next Update rebuilds the map.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TrueSync;

/// <summary>
/// View representation of a map.
/// </summary>
public class MapView : MonoBehaviour
{
    #region Attributes
    public ConnectionView connectionPrefab;
    public CityView cityPrefab;

    private List<ConnectionView> connections;

    private bool initialized = false;
    #endregion


    /// <summary>
    /// Units that have had a view created by CreateUnitView.
    /// </summary>
    List<Unit> activeUnits = new List<Unit>();

   
    #region UnityMethods

    void Update()
    {
        // InitMap leaves initialized false while the map is missing or not ready, so this retries
        // every frame.
        if (!initialized)
        {
            InitMap();
        }

        if (initialized)
        {
            UpdateUnits();
        }
    }

    public void Reinitialize() {
        if (!initialized) {
            return;
        }
        // Only connection views are destroyed here. InitMap clears each city's children itself
        // before it adds a new CityView.
        foreach (ConnectionView conView in connections) {
            Destroy(conView.gameObject);
        }
        initialized = false;
    }

    #endregion

    // ##########################################################################
    // PRIVATE
    // ##########################################################################

    private void InitMap()
    {
        GameMap map = GameStateManager.GetMap();
        if (map != null && map.Initialized)
        {

            connections = new List<ConnectionView>();

            foreach (Connection con in map.GetConnections())
            {
                GameObject go = GameObject.Instantiate(connectionPrefab.gameObject);
                ConnectionView conView = go.GetComponent<ConnectionView>();
                conView.SetConnection(con);

                go.transform.SetParent(this.gameObject.transform);

                connections.Add(conView);
            }

            // The local player's id, used below to ping the rings of cities that player owns.
            int myPlayerId = InputController.instance.localPlayerController.player.PlayerID;

            // Cities are found as child components of this object, not taken from the game map.
            City[] cities = gameObject.transform.GetComponentsInChildren<City>();
            foreach (City city in cities)
            {
                // Removes any earlier view under the city, so a rebuild does not stack two
                // CityViews.
                Utils.DestroyAllChildren(city.gameObject);

                GameObject go = GameObject.Instantiate(cityPrefab.gameObject, city.gameObject.transform,false);
                CityView cityView = go.GetComponent<CityView>();
                cityView.AssignedCity = city;
                go.transform.position = city.gameObject.transform.position;

                // The prefab's own collider is removed, so the only sphere collider sits on the
                // City object with radius 0.5.
                SphereCollider oldCol = go.GetComponent<SphereCollider>();
                Destroy(oldCol);
                
                if (city.gameObject.GetComponent<SphereCollider>() == null)
                    city.gameObject.AddComponent<SphereCollider>();
                SphereCollider collider = city.gameObject.GetComponent<SphereCollider>();
                collider.radius = 0.5f;

                if (city.OwnerID == myPlayerId) {
                    cityView.HighlightPing();
                }
            }

            initialized = true;
            // Scene load time runs from waiting for the opponent to scene load start. Map load
            // time runs from scene load start to now. The int casts drop the fractions.
            int sceneLoadingDuration = (int)(SessionData.SceneLoadStart - SessionData.WaitForOpponentStart);
            int mapLoadingDuration = (int)(Time.realtimeSinceStartup - SessionData.SceneLoadStart);
            // Timings are reported only outside single-player debug mode.
            if (!DebugController.Instance.IsSinglePlayerDebugMode()) {
                Melmera.Tracking.TrackingController.Instance.SendGameSceneLoadingData(DataManager.Instance.GetGameSparksID(), sceneLoadingDuration, mapLoadingDuration);
            }

            LoadingScreen.Instance.HideLoadingScreen();
        }
        
    }



    private void UpdateUnits()
    {
        GameMap map = GameStateManager.GetMap();

        if (map.Initialized)
        {
            foreach (Connection con in map.GetConnections())
            {
                // Connections that are not yet initialised are skipped; their ConnectionView
                // initialises them.
                if (!con.IsInitialized())
                {
                    continue;
                }

                foreach (Segment seg in con.Segments)
                {
                    UpdateUnitStack(seg);
                }
            }

            foreach (City city in map.GetCities())
            {
                UpdateUnitStack(city.Stack);
            }
        }
    }

    private UnitView CreateUnitView(Unit unit, int ownerID)
    {
        activeUnits.Add(unit);
       
        UnitView unitView = UnitView.CreateForUnit(unit, ownerID);

        unitView.gameObject.transform.SetParent(gameObject.transform, true);

        return unitView;
    }

    private void UpdateUnitStack(UnitStack unitStack)
    {
        // Null stacks are logged and skipped instead of throwing.
        if (unitStack == null || unitStack.Units == null)
        {
            Debug.Log("MapView: Update called on null unit stack");
            return;
        }

        // index is the unit's place in the stack and selects its slot in CalculateUnitPosition.
        int index = 0;
        foreach (Unit unit in unitStack.Units)
        {
            Vector3 targetPos = CalculateUnitPosition(unit, index);
            UnitView unitView = unit.UnitView;

            if (unitView == null)
            {
                // A new view starts at the stack position and eases toward its slot from there.
                unitView = CreateUnitView(unit, unitStack.OwnerID);
                unitView.transform.position = unit.Stack.Position;
            }

            // Remaining distance to the slot, read before moving. A gap over 0.1 counts as
            // walking.
            Vector3 velocity = targetPos - unitView.transform.position;

            bool shooting = unit.IsAttacking;
            bool walk = velocity.magnitude > 0.1f;

            Animator anim;
            if (unit.UnitView.Animator == null)
            {
                anim = unit.UnitView.gameObject.GetComponent<Animator>();
            } else
            {
                anim = unit.UnitView.Animator.GetComponent<Animator>();
            }

            // Shooting overrides walking, and idle is set only when the unit does neither.
            anim.SetBool("walk", !shooting && walk);
            anim.SetBool("shoot", shooting);
            anim.SetBool("idle", !walk && !shooting);

            float angle = CalculateUnitDirection(unit, velocity);
            // The animator gets direction as a fraction of a full turn, so 90 degrees becomes
            // 0.25.
            anim.SetFloat("direction", angle / 360.0f);

            if (unit.UnitView.ShootingAnimator != null) {
                unit.UnitView.ShootingAnimator.GetComponent<Animator>().SetFloat("direction", angle / 360.0f);
            }

            // The step fraction is 0.1 × distance × speed × time scale, so distant units close
            // faster. Distance 2, speed 1 and time scale 1 move 20% of the gap. Lerp clamps the
            // fraction at 1.
            unitView.transform.position = Vector3.Lerp(unitView.transform.position, targetPos, 0.1f * Vector3.Distance(unitView.transform.position, targetPos) * (float)unit.Speed * Utils.TimeScale);

            GameObject hpBar = unit.UnitView.UnitHPBar;
            if (hpBar != null)
            {
                // The HP bar's y scale is the unit's remaining hitpoint fraction.
                float scale = (unit.CurrentHitPoints / unit.HitPoints).AsFloat();
                Vector3 preScale = hpBar.transform.localScale;
                hpBar.transform.localScale = new Vector3(preScale.x, scale, preScale.z);
            }

            index++;
        }
    }

    /// <summary>
    /// Facing comes from the attack target, else the movement target, else this frame's motion.
    /// With a zero vector the animator's current direction is kept.
    /// </summary>
    protected float CalculateUnitDirection(Unit unit, Vector3 moveVector)
    {
        Vector3 lookDir;
        if (unit.IsAttacking)
        {
            lookDir = unit.AttackTarget.Position - unit.Stack.Position;
        } else if (unit.IsMoving)
        {
            lookDir = unit.MovementTarget.Position - unit.Stack.Position;
        } else
        {
            lookDir = moveVector;
        }

        if (lookDir.magnitude > 0)
        {
            Vector2 targetVector = new Vector2(lookDir.x, lookDir.z);
            Vector2 referenceVector = new Vector2(0, 1);
            
            float angle = Vector2.Angle(referenceVector, targetVector);

            // The Vector2s widen to Vector3 with z 0, so the cross product's z equals minus the
            // target's x. Looking toward negative x flips the angle, giving a clockwise 0-360
            // bearing from +z: +x gives 90 and -x gives 270.
            if (Vector3.Cross(referenceVector, targetVector).z > 0)
            {
                angle = 360 - angle;
            }

            // A fixed 195-degree offset is added, then values above 360 wrap: 90 becomes 285, and
            // 270 becomes 465-360 = 105.
            angle += 195;

            if (angle > 360)
            {
                angle -= 360;
            }

            return angle;
        }
        else
        {
            GameObject animated = unit.UnitView.Animator == null ? unit.UnitView.gameObject : unit.UnitView.Animator;
            return animated.GetComponent<Animator>().GetFloat("direction");
        }
    }

    #region SubMethods

    /// <summary>
    /// Units in a city stack sit on a ring around it. On a road they fan over a half circle and
    /// shift along the road as they move.
    /// </summary>
    protected Vector3 CalculateUnitPosition(Unit unit, int unitIndex)
    {

        Vector3 unitOffset = Vector3.zero;
        UnitStack stack = unit.Stack;

        int numUnits = stack.NumUnits();
        if (!stack.IsInCity)
        {
            if (numUnits > 1)
            {
                float radius = 0.15f;

                
                // Road units spread across 180 degrees at radius 0.15, so 3 units sit at 0, 60 and
                // 120 degrees.
                float horizontalAngle = (180.0f / numUnits) * unitIndex;
                unitOffset = Quaternion.Euler(0, horizontalAngle, 0) * (Vector3.forward * radius);
            }
        } else
        {
           
            
            // The city ring radius is half the mod's segment length. From 12 units on, two of
            // every three move out by a quarter of the length, forming inner and outer rings.
            float diameter = Mod.Instance.SegmentLength.AsFloat();
            float radius = diameter / 2;
            if (numUnits >= 12)
            {
                if (unitIndex % 3 != 0)
                {
                    radius += diameter / 4;
                }
            }
            // Angles start at 180 and divide the full circle, so 4 units sit at 180, 270, 360 and
            // 450 degrees.
            float horizontalAngle = 180 + (360.0f / numUnits) * unitIndex;
            unitOffset = Quaternion.Euler(0, horizontalAngle, 0) * (Vector3.forward * radius);
        }

        if (!stack.IsInCity && unit.MovementTarget != null)
        {

            int direction = stack.Connection.GetDirection(unit.Target.City);

            // A moving road unit is pushed toward its movement target by half its progress times
            // the gap, signed by the connection's direction toward the target city.
            unitOffset += (unit.MovementTarget.Position - stack.Position) * (direction * unit.MovementProgress.AsFloat() * 0.5f);
        }

        return stack.Position + unitOffset;
    }

    #endregion

    #region Getter/Setter

    /// <summary>
    /// Returns the cities found among this object's children, in the order GetComponentsInChildren
    /// gives.
    /// </summary>
    public List<City> GetCities()
    {
        City[] citiesArray = GetComponentsInChildren<City>();
        List<City> cities = new List<City>();
        for (int i = 0; i < citiesArray.Length; i++)
        {
            cities.Add(citiesArray[i]);
        }
     
        return cities;
    }
    #endregion
}
