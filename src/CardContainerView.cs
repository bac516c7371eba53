/*
 * Keeps a row of card views under this object in step with the local player's hand on every synced
 * update. Views are matched to cards by index. Missing views are created from the prefab. An
 * existing view is reinitialised only when its card type changes. If there are more views than
 * cards, every view is destroyed and the row is rebuilt from index 0. The energy bar is shown only
 * while at least one card view exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TrueSync;

public class CardContainerView : TrueSyncBehaviour
{
    public GameObject cardPrefab;
    /// <summary>
    /// Starts as null; the first update creates the list instead of clearing it.
    /// </summary>
    public List<IngameCardBehaviour> cardViews = null;
    // Use this for initialization
    public override void OnSyncedStart()
    {
        base.OnSyncedStart();
    }

    // Update is called once per frame
    public override void OnSyncedUpdate()
    {
        Player localPlayer = InputController.instance.localPlayerController.player;
        UpdateCards(localPlayer.Hand);
    }

    private void UpdateCards(List<Card> cards)
    {
        if (cardViews == null)
        {
            cardViews = new List<IngameCardBehaviour>();
        }
        else if (cardViews.Count > cards.Count)
        {
            // All views are removed, not only the surplus ones, so the loop below recreates the
            // whole row in hand order.
            while (cardViews.Count > 0)
            {
                Destroy(cardViews[0].gameObject);
                cardViews.RemoveAt(0);
            }
        }

        for (int i = 0; i < cards.Count; i++)
        {
            Card c = cards[i];
            // Indices beyond the current views need a new view; lower indices reuse the view
            // already at that index.
            if (i >= cardViews.Count)
            {
                GameObject go = Instantiate(cardPrefab);
                IngameCardBehaviour behaviour = go.AddComponent<IngameCardBehaviour>();
                // The in-game copy has no Button, so clicks on it do not reach that component.
                Destroy(go.GetComponent<Button>());
                go.transform.SetParent(gameObject.transform, false);
                go.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                // The behaviour is initialised before the UI, and it holds the card that later
                // updates compare against.
                behaviour.Initialize(c);
                CardUIView ui = go.GetComponent<CardUIView>();
                ui.InitUI(c, true, true, false, CardUIView.AmountType.NONE, CardUIView.ActionMode.NONE, true);
                cardViews.Add(behaviour);
            }
            else
            {
                IngameCardBehaviour oldBehaviour = cardViews[i];
                // Only CardTypeID is compared, so a different card of the same type at this index
                // keeps the old view unchanged.
                if (oldBehaviour.assignedCard.CardTypeID != c.CardTypeID)
                {
                    oldBehaviour.Initialize(c);
                    CardUIView ui = oldBehaviour.gameObject.GetComponent<CardUIView>();
                    ui.InitUI(c, true, true, false, CardUIView.AmountType.NONE, CardUIView.ActionMode.NONE, true);
                }
            }
        }
        // The energy bar is shown only while at least one card view exists.
        EnergyBarView.instance.gameObject.SetActive(cardViews.Count > 0);
    }

    private void Update()
    {
    }
}
