using UnityEngine;
using System.Collections.Generic;
using System;
using TrueSync;

/// <summary>
/// Holds one player's identity, colour, action points and card piles. The cards cycle from the deck
/// to the hand, then to the used pile, then back to the deck.
/// </summary>
[Serializable]
public class Player
{
	// Unique identifier for the neutral pop up player (no country or anything)
	public static int neutralPlayerID = 0;
	public static int singlePlayerID = 1;

	/**
	 * Checks if it is an AI player.
	 */
	private bool aiPlayer = true;


	
	/**
	 * The unique ID of this player within the round.
	 */
	[SerializeField]
	private int playerId = 0;
	
	/**
	 * The player's name.
	 */
	[SerializeField]
	private string name;
	
	/**
	 * The player's unit color.
	 */
    [SerializeField]
    private Color color;

	
	[SerializeField]
	private FP actionPoints;
	
	private List<Card> deck;
	
	private List<Card> hand;
	
	private List<Card> usedDeck;
	
	private int totalPoints;


	/**
	 * Return the player's ID
	 *
	 * @return {int} The player's ID
	 */
	public int PlayerID
	{
		get 
		{
			return playerId;
		}
		set
		{
			this.playerId = value;
		}
	}
	
	/**
	 * Gets the action points of the player.
	 */
	public FP ActionPoints
	{
		get
		{
			return this.actionPoints;
		}
		set
		{
			this.actionPoints = value;
		}
	}
	
	/**
	 * Return the player's unit color.
	 *
	 * @return {Color} The player's unit color .
	 */
	public Color Color
	{
		get
			{
				return this.color;
			}
	}
    public Color ColorDesaturated
    {
        get
        {
            // Moves the colour 60% of the way toward white. For example, pure red (1,0,0) becomes
            // (1,0.6,0.6).
            return Color.Lerp(Color, Color.white, 0.6f);
        }
    }
	
	/**
	 * Returns if it's an AI player.
	 */
	public bool AiPlayer
	{
		set
		{
			aiPlayer = value;
		}

		get
		{
			return aiPlayer;
		}
	}


	

	/**
	 * The player's name
	 */
	public string Name
	{
		get { return this.name; }
		set { this.name = value; }
	}
	
	/**
	 * The player's deck of cards. Should only hold undrawn cards.
	 * Returns null if the cards have not been assigned to the player.
	 */
	public List<Card> Deck
	{
		get { return this.deck; }
		set { this.deck = value; }
	}
	
	/**
	 * The player's hand of cards. The player may have max four cards.
	 */
	public List<Card> Hand
	{
		get 
		{ 
			if(hand == null)
			{
				hand = new List<Card>();
			}
			return this.hand; 
		}
		set { this.hand = value; }
	}
	
	/**
	 * Cards the player has already used. Will be used if the player has used
	 * all his cards.
	 */
	public List<Card> UsedDeck
	{
		get 
		{
			if(usedDeck == null)
			{
				usedDeck = new List<Card>();
			}
			return this.usedDeck;
		}
	}
	
	/**
	 * Returns a random card from the deck. If the deck is empty but the 
	 * cards have been used, uses these cards to fill the empty deck.
	 */
	private Card DrawCard()
	{
		List<Card> currentDeck = this.Deck;

		// An empty deck is refilled with the whole used pile, which is then emptied. If both piles
		// are empty, no card is drawn and null is returned.
		if(currentDeck.Count == 0)
		{
			currentDeck.AddRange(UsedDeck);
			UsedDeck.Clear();
		}

		Card drawnCard = null;

		if (currentDeck.Count > 0)
		{
			// With the tutorial active, cards always come off the front in deck order, so each
			// draw is predictable. The AI, which every peer runs in the synced update, draws with
			// the synced random.
			int randomIndex = TutorialController.Instance.TutorialEnabled ? 0 : AiPlayer ? TSRandom.Range(0, currentDeck.Count) : UnityEngine.Random.Range(0, currentDeck.Count);

		    drawnCard = currentDeck[randomIndex];
			currentDeck.RemoveAt(randomIndex);
		}

		return(drawnCard);
	}
	
	/**
	 * Draws Cards until the player's hand holds the max. card amount.
	 * 
	 * @return Returns if new cards were drawn.
	 */
	public bool GetHand()
	{
		// If the hand is not initialized, initialize it first.
		if(Hand == null)
		{
			Hand = new List<Card>();
		}
		
		
		
		bool newCardsDrawn = false;

		int maxHandSize = 4;

		// In the tutorial, a human player's hand is capped at the number of unlocked cards instead
		// of four.
		if (!AiPlayer && TutorialController.Instance.TutorialEnabled)
		{
			maxHandSize = TutorialController.Instance.UnlockedCards;
		}

		// Draw new cards until the player's hand is full or no card is left to draw
		while(Hand.Count < maxHandSize && Deck.Count + UsedDeck.Count > 0)
		{
			Hand.Add(DrawCard());
			newCardsDrawn = true;
		}
		
		
		return (newCardsDrawn);
	}
	
	/**
	 * Resets the deck/hand.
	 */
	public void ResetDeck()
	{
		// Only the hand and the used pile are reset; the Deck list keeps its cards.
		this.Hand = new List<Card>();
		this.usedDeck = new List<Card>();
	}
	
	/**
	 * Removes the card from the hand.
	 */
	public void PlayCardFromHand(Card card)
	{
		List<Card> cardHand = this.Hand;
		
		for(int cardIndex = 0; cardIndex < cardHand.Count; cardIndex++)
		{
			Card currentCard = cardHand[cardIndex];
			// Cards match by CardTypeID, not by reference, and only the first matching card is
			// played.
			if(currentCard.CardTypeID == card.CardTypeID)
			{
				UsedDeck.Add(currentCard);
				
				Card drawnCard = DrawCard();
				
				if(drawnCard != null)
				{
					// The new card takes the played card's slot, so the other cards in the hand
					// keep their positions.
					cardHand[cardIndex] = drawnCard;
				}
				else
				{
					cardHand.RemoveAt(cardIndex);
				}
				
				break;
			}
		}
	}

	/// <summary>
	/// Exchanges the two players' colours. Views that were already tinted keep their old colours
	/// until Init runs again.
	/// </summary>
	public void SwapPlayerColors(Player player2)
	{
		Color tempColor = player2.color;
		player2.color = this.color;
		this.color = tempColor;
	}

	public int TotalPoints {
		get { return totalPoints; }
		set { totalPoints = value; }
	}

	public LeaderboardEntryData LeaderboardEntry {
		get { return leaderboardEntry; }
		set { leaderboardEntry = value; }
	}

	private LeaderboardEntryData leaderboardEntry;
}
