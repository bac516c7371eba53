/*
 * Turns a card dropped on this slot, or a mouse release while a card is selected, into a play
 * command sent through InputController. Both paths hide the range indicator and stop if the game
 * is over. A card played on the map sends the map point as integers: each coordinate is multiplied
 * by 1000 and rounded up. Any other card needs a city under the mouse; with no city, nothing is
 * sent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TrueSync;

public class CardSlotView: MonoBehaviour, IDropHandler
{
    public void OnDrop(PointerEventData eventData)
    {
        GameStateManager.instance.rangeIndicator.SetActive(false);
        if (GameStateManager.instance.gameOver) { return; }

        // The card being dragged is read from a static field on IngameCardBehaviour; if nothing is
        // being dragged, the drop does nothing.
        IngameCardBehaviour draggedCard = IngameCardBehaviour.dragItem;
        if (draggedCard != null)
        {
            Card card = draggedCard.GetComponent<IngameCardBehaviour>().assignedCard;
            if (card.ShouldPlayOnMap())
            {
                Vector3 pos = InputController.instance.GetMousePositionOnMap();
                // Coordinates are sent as integers in thousandths of a map unit, rounded up; for
                // example, x = 1.2344 becomes 1235.
                InputController.instance.OnApplyCardInputGiven(Mathf.CeilToInt((pos.x * 1000)), Mathf.CeilToInt(pos.z * 1000), card);
            }
            else
            {
                City mouseCity = InputController.instance.GetCityAtMouse();
                if (mouseCity != null)
                {
                    // Non-map cards are sent with their own CardLevel and the city under the
                    // mouse.
                    InputController.instance.OnApplyCardInputGiven(mouseCity, card, card.CardLevel);
                }
            }

        }

    }

    void OnGUI()
    {
        // This handles only a left-button release that is not over a UI element and only while a
        // card is selected, so releases over the card row are ignored here.
        if (Input.GetMouseButtonUp(0) && !EventSystem.current.IsPointerOverGameObject() && IngameCardBehaviour.selectedItem != null)
        {
            Card card = IngameCardBehaviour.selectedItem.assignedCard;
            IngameCardBehaviour.selectedItem.ToggleHighlight();
            // As on a drop: the range indicator is hidden and nothing is played once the game is over.
            GameStateManager.instance.rangeIndicator.SetActive(false);
            if (GameStateManager.instance.gameOver) { return; }
            if (card.ShouldPlayOnMap())
            {
                Vector3 pos = InputController.instance.GetMousePositionOnMap();
                InputController.instance.OnApplyCardInputGiven(Mathf.CeilToInt((pos.x * 1000)), Mathf.CeilToInt((pos.z * 1000)), card);
            }
            else
            {
                City mouseCity = InputController.instance.GetCityAtMouse();
                if (mouseCity != null)
                {
                    InputController.instance.OnApplyCardInputGiven(mouseCity, card, card.CardLevel);
                }
            }
        }
    }

}
