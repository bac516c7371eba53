using UnityEngine;

using TrueSync;

/// <summary>
/// Presents one Unit: tints its sprites in the owner's colour and, each frame, drives the animator
/// and the HP bar from the unit's state.
/// </summary>
public class UnitView : MonoBehaviour {
		private Unit unit = null;
		
		/**
		 * The unit's death effect.
		 */
		public GameObject deadEffect;
		
		/**
		 * The base unit renderer.
		 */
		[Tooltip("The base unit renderer")]
		public SpriteRenderer unitRenderer;
		
		/**
		 * The player mask. Colored in the player's player color
		 */
		[Tooltip("Colored in the player's primary color.")]
		public SpriteRenderer playerMask;
		
		/**
		 * The unit level marker. The GameObject will always be shown, containing
		 * a sprite renderer for the indicator image and the needed number.
		 */
		[Tooltip("Shows the unit level. Should contain a text element which actually shows the level.")]
		public GameObject unitLevelMarker;
		
		/**
		 * The unit's hp bar. It contains a small bar image, and a second image which
		 * shows the remaining hp.
		 */
		[SerializeField]
		[Tooltip("The unit's HP bar.")]
		private GameObject unitHPBar;
		
		/**
		 * If set, then the unit sprite itself will be colorized using the player's color.
		 */
		[Tooltip("If true, the unit sprite itself is colorized in the player's color.")]
		public bool colorizeUnitRenderer = false;
		
		[SerializeField]
		[Tooltip("The unit's animator.")]
		private GameObject animator;
		
		[SerializeField]
		[Tooltip("The shooting animator.")]
		private GameObject shootingAnimator;
		
		
		/**
		 * Initializes the UnitView. Binds the UnitView with the given unit and adapts the unit's
		 * appearance to the Unit's ownership.
		 */
		public void Init(Unit unit, int ownerID)
		{
			// Both links must be set before ResetAnimations below, because it reads the animator
			// through unit.UnitView.
			unit.UnitView = this;
			
			this.unit = unit;
			
			Player player = GameStateManager.instance.gameState.GetPlayerByID(ownerID);
			
			if(player != null)
			{
				if(colorizeUnitRenderer)
				{
					unitRenderer.color = player.ColorDesaturated;
				}
				if(playerMask)
				{	
					playerMask.color = player.Color;
				}
			}
			
			// Change the unit level tag
			if(unitLevelMarker)
			{
				SpriteRenderer spriteRenderer = unitLevelMarker.GetComponent<SpriteRenderer>();
               
					
				if(spriteRenderer)
				{
				
					// The unit level indexes the icon array directly, so every level a unit can
					// have needs an entry in UnitLevelIcons.
					spriteRenderer.sprite = Mod.Instance.UnitLevelIcons[unit.Level];
				}
			}
			
			// Change the unit's hpbar color to his player's color
			if(UnitHPBar && player != null)
			{
			
				SpriteRenderer[] childSpriteRenderers = UnitHPBar.GetComponentsInChildren<SpriteRenderer>();
				
				foreach(SpriteRenderer childRenderer in childSpriteRenderers)
				{
					// Only the HP bar children on sorting orders 3 and 4 take the player colour;
					// the other children keep their own colours.
					if(childRenderer.sortingOrder == 4 || childRenderer.sortingOrder == 3)
						childRenderer.color = player.Color;
				}
			}
            
			
			// Reset the main animation
			ResetAnimations();
		}
		
		void Update () 
		{
			if(unit == null || unit.Alive == false)
				return;
			
			
			
			bool  attacking = unit.IsAttacking;
			bool moving = unit.IsMoving;
			
			
			// A change of the logic position since the last frame also counts as walking, even
			// when the unit did not report IsMoving for that tick.
			if(!transform.position.Equals(unit.Position.ToVector()))
			{
				transform.position = unit.Position.ToVector();
				moving = true;
			}
			
			// Without an assigned animator object, this GameObject must carry the Animator itself.
			var unitAnimator = (unit.UnitView.Animator == null) ? unit.UnitView.gameObject.GetComponent<Animator>() : unit.UnitView.Animator.GetComponent<Animator>();
			
			// The three flags exclude each other: walking wins over shooting, and idle is set only
			// when the unit neither walks nor attacks.
			unitAnimator.SetBool("walk", moving);
			unitAnimator.SetBool("shoot", (!moving && attacking));
            unitAnimator.SetBool("idle", (!moving && !attacking));
			unitAnimator.SetFloat("direction", CalculateUnitDirection(unit, unit.GetFaceDirection()));
			
			// Apply the unit hp bar
			
			if(UnitHPBar != null)
			{
				Animator hpBarAnimator = UnitHPBar.GetComponent<Animator>();
				
				
				// If the HP bar is active:
				// - Set the bar according to the unit's current hp
				
				if(UnitHPBar.gameObject.activeSelf)
				{
					// The bar value runs from 0 at full health to 0.8 at no health, e.g. 50 of 100
					// HP gives (1 - 0.5) * 0.8 = 0.4.
					float hpBarValue = 1.0f - (unit.CurrentHitPoints / unit.HitPoints).AsFloat();
					
					hpBarValue = hpBarValue * 0.8f;
					
					hpBarAnimator.SetFloat("hitpoints", hpBarValue);
				}
			}
		}
		
		private void ResetAnimations()
		{
			var unitAnimator = (unit.UnitView.Animator == null) ? unit.UnitView.gameObject.GetComponent<Animator>() : unit.UnitView.Animator.GetComponent<Animator>();
			
			
			// Reset hp bar reset
			if(UnitHPBar != null)
			{
				Animator hpBarAnimator = UnitHPBar.GetComponent<Animator>();
				
				if(UnitHPBar.gameObject.activeSelf)
				{
					hpBarAnimator.SetFloat("hitpoints", 0.0f);
				}
			}
			
			// Set main animation to idle
			unitAnimator.Play("INITIAL STATE");
		}
		
		
		/// <summary>
		/// Maps a facing vector, taken in the x/z plane, to one of eight 45° direction sectors (0
		/// to 7) for the animator. A zero vector gives sector 0.
		/// </summary>
		private int CalculateUnitDirection(Unit unit, Vector3 targetVector)
		{
			if (targetVector.magnitude > 0) {
				
				Vector2 targetVector2 = new Vector2 (targetVector.x , targetVector.z);			
				
				Vector2 northVector = new Vector2 (0, 1);
							
				float angle = Vector2.Angle (northVector, targetVector2);
				
				// Store the product of the vectors into a new vector along its axis
				Vector3 cross = Vector3.Cross (northVector, targetVector2);

				// if the z is positive, it means the angle is on the other side of the unit...
				if (cross.z > 0) {
					// ...so we subtract the angle from 360 to get its real measurement
					angle = 360 - angle;
				}
				
				// The 195° offset turns the sectors. Facing north (0 degrees) ends at 195, which
				// is sector 4. Facing east (90 degrees) ends at 285, which is sector 6.
				angle += 195;
				
				// If the angle is more than 360, subtract 360.
				if(angle > 360)
				{
					angle -= 360;
				}
						
				// The % 8 folds an angle of exactly 360 back to sector 0.
				return ((int) ((angle / 360.0f) * 8.0f) % 8);
			}
			
			return 0;
		}
		
		/**
		 * Returns the Unit
		 */
		public Unit Unit
		{
			get { return this.unit; }
		}
		
		/**
		 * Instantiates a new UnitView GameObject for the given unit and owned by the
		 * given ownerID (see Player class for mor information.)
		 */
		public static UnitView CreateForUnit(Unit unit, int ownerID)
		{
			
			// A pooled object is reused when there is one. Only newly created objects add to
			// initNewObject.
			GameObject v = GameStateManager.instance.PullFromUnitPool(unit, ownerID);
            
			
			if (v == null) {

				// The blue/red split is used only when both prefabs exist. The local player's
				// units get blue, and every other owner gets red.
				if (unit.UnitClass.UnitPrefabBlue != null  && unit.UnitClass.UnitPrefabRed != null) {
					// With no local player controller, every unit uses the red prefab.
					if (InputController.instance.localPlayerController != null && InputController.instance.localPlayerController.PlayerID == ownerID) {
						v = GameObject.Instantiate(unit.UnitClass.UnitPrefabBlue.gameObject);
					} else {
						v = GameObject.Instantiate(unit.UnitClass.UnitPrefabRed.gameObject);
					}
				}
				 else {
					v = GameObject.Instantiate(unit.UnitClass.UnitPrefab.gameObject);
				}
				GameStateManager.instance.initNewObject++;
				
			}

			// The prefab must carry a UnitView component. Init then rebinds a pooled object to
			// this unit and this owner.
			UnitView unitView = v.GetComponent<UnitView>();
			unitView.Init(unit, ownerID);
				
			return unitView;
		}

		/**
		 * Gets the unit's hp bar shown above the unit.
		 */
		public GameObject UnitHPBar
		{
			get { return unitHPBar; }
		}
		
		/**
		 * Gets the main animator. May be null. If no animator is set here, this
		 * component must be attached to a GameObject with an Animator.
		 */
		public GameObject Animator
		{
			get { return animator; } 
		}
		
		/**
		 * Gets the shooting animator. May be null.
		 */
		public GameObject ShootingAnimator
		{
			get { return shootingAnimator; }
		}
		
		/**
		 * Called when the unit takes damage. Currently shows no effect.
		 */
		public void PlayHitAnimation()
		{
		}
	}
