using UnityEngine;

/// <summary>
/// Turns the local player's mouse input on the map into commands: a press on an own city released
/// on a city it has a road to opens the road, a press and release on a road segment cuts it, and
/// hand cards dropped on a city or the map are played.
/// </summary>
public class InputController : MonoBehaviour
{
	public static InputController instance;

	public PlayerActionsController localPlayerController;
	public ActionsController opponentPlayerController;
	public AiActionsController aiActionsControllerPrefab;

	private City pressedCity;
	private City cityAtMouse;
	private SegmentView pressedSegment;

	void Awake()
	{
		instance = this;
	}

	void Update()
	{
		if (localPlayerController == null || IngameCardBehaviour.dragItem != null)
		{
			return;
		}

		cityAtMouse = GetCityAtMouse();
		if (Input.GetMouseButtonDown(0))
		{
			pressedCity = cityAtMouse != null && cityAtMouse.OwnerID == localPlayerController.PlayerID ? cityAtMouse : null;
			pressedSegment = cityAtMouse == null ? GetSegmentAtMouse() : null;
		}
		if (Input.GetMouseButtonUp(0))
		{
			if (pressedCity != null && cityAtMouse != null && cityAtMouse != pressedCity
				&& pressedCity.GetConnectionToCity(cityAtMouse.LocationID) != null)
			{
				localPlayerController.EstablishConnection(pressedCity.LocationID, cityAtMouse.LocationID);
			}
			else if (pressedSegment != null && pressedSegment == GetSegmentAtMouse())
			{
				localPlayerController.RemoveConnection(pressedSegment.connectionID, pressedSegment.transform.GetSiblingIndex());
			}
			pressedCity = null;
			pressedSegment = null;
		}
	}

	/// <summary>
	/// The city pressed on, and while a road is dragged from it, the city under the cursor.
	/// </summary>
	public bool IsHighlighted(City city)
	{
		return city != null && (city == pressedCity || (pressedCity != null && city == cityAtMouse));
	}

	public bool IsActiveTarget(City city)
	{
		return pressedCity != null && city == cityAtMouse && city != pressedCity;
	}

	/// <summary>
	/// The point on the ground plane under the mouse.
	/// </summary>
	public Vector3 GetMousePositionOnMap()
	{
		return Camera.main.ScreenToWorldPoint(Input.mousePosition);
	}

	/// <summary>
	/// The city whose collider is under the mouse, or null.
	/// </summary>
	public City GetCityAtMouse()
	{
		Vector3 point = GetMousePositionOnMap();
		foreach (City city in FindObjectsOfType<City>())
		{
			SphereCollider collider = city.GetComponent<SphereCollider>();
			float radius = collider != null ? collider.radius * city.transform.localScale.x : city.CityRadius;
			Vector3 offset = city.transform.position - point;
			offset.y = 0;
			if (offset.magnitude <= radius)
			{
				return city;
			}
		}
		return null;
	}

	private SegmentView GetSegmentAtMouse()
	{
		Vector3 point = GetMousePositionOnMap();
		SegmentView closest = null;
		float closestDistance = Mod.Instance.SegmentLength.AsFloat() / 2;
		foreach (SegmentView segment in FindObjectsOfType<SegmentView>())
		{
			Vector3 offset = segment.transform.position - point;
			offset.y = 0;
			if (offset.magnitude <= closestDistance)
			{
				closest = segment;
				closestDistance = offset.magnitude;
			}
		}
		return closest;
	}

	/// <summary>
	/// A map card: x and y are thousandths of the world x and z of the drop point.
	/// </summary>
	public void OnApplyCardInputGiven(int x, int y, Card card)
	{
		localPlayerController.ApplyCardToMap(card.CardTypeID, x, y);
	}

	public void OnApplyCardInputGiven(City city, Card card, int cardLevel)
	{
		localPlayerController.ApplyCardToProvince(card.CardTypeID, city.LocationID, cardLevel);
	}
}
