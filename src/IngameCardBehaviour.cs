using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A card in the match hand: dragged onto the map (dragItem) or selected by a click (selectedItem)
/// and then played on the next map click.
/// </summary>
public class IngameCardBehaviour : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IPointerClickHandler
{
    public static IngameCardBehaviour dragItem;
    public static IngameCardBehaviour selectedItem;

    public Card assignedCard;

    public void Initialize(Card card)
    {
        assignedCard = card;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragItem = this;
        if (assignedCard.ShouldPlayOnMap())
        {
            GameStateManager.instance.rangeIndicator.SetActive(true);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        dragItem = null;
        GameStateManager.instance.rangeIndicator.SetActive(false);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        ToggleHighlight();
    }

    /// <summary>
    /// Selects this card, or deselects it when it is the selected one.
    /// </summary>
    public void ToggleHighlight()
    {
        if (selectedItem == this)
        {
            selectedItem = null;
            transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
        }
        else
        {
            if (selectedItem != null)
            {
                selectedItem.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
            }
            selectedItem = this;
            transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
        }
    }

    void OnDestroy()
    {
        if (dragItem == this)
        {
            dragItem = null;
        }
        if (selectedItem == this)
        {
            selectedItem = null;
        }
    }
}
