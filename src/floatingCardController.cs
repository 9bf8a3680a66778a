/*
 * Keeps a row of floating card sprites under this object in step with a deck count.
 * CoCreateCardsDelayed builds one card per deck entry, scatters the cards, then gathers them into
 * a row. UpdateCards later adds or trims cards at the end of the list. Each card is eventually
 * told to Move after a delay. The shared cards list fixes each card's x offset and draw order by
 * its index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville;
using Holoville.HOTween;

public class floatingCardController : MonoBehaviour 
{
    gameController GC;
    public List<GameObject> cards = new List<GameObject>();
    /// <summary>
    /// Stays true until the first batch of cards added by UpdateCards is set moving; later
    /// additions each move on their own.
    /// </summary>
    private bool firstDeal = true;
        
    void Awake()
    {
        GC = GameObject.Find("GameController").GetComponent<gameController>();
    }

    public void RemoveCards()
    {
		if (cards.Count > 0)
		{
	        foreach (GameObject card in cards)
	        {
	            Destroy(card);
	        }
		}

        cards.Clear();
    }

    public void UpdateCards(int deckSize)
    {
        if (deckSize < cards.Count)
        { 
            // Cards are trimmed from the end, so the remaining cards keep their x offsets and
            // sorting orders.
            int dif = cards.Count - deckSize;
            for (int i = 0; i < dif; i++)
            {
                Destroy(cards[cards.Count - 1]);
                cards.RemoveAt(cards.Count - 1);
            }

            // Shifts the whole row left by 3.84 per remaining card.
            gameObject.transform.localPosition = new Vector3(cards.Count * -3.84f, -530, 0);
        }
        else if (deckSize > cards.Count)
        {
            int dif = cards.Count - deckSize;
            dif *= -1;
            for (int i = 0; i < dif; i++)
            {
                GameObject card = Instantiate((GameObject)Resources.Load("floatingCard"));
                card.transform.parent = gameObject.transform;
                card.transform.localScale = new Vector3(1, 1, 1);
                // New cards get x = index * 8 and sorting order 57 minus index. For example,
                // growing from 3 to 5 cards places them at x 24 and 32 and leaves the parent at 4
                // * -3.84 = -15.36, since Count is read before each Add.
                card.GetComponent<tk2dSprite>().SortingOrder = 57 - cards.Count;
                card.transform.localPosition = new Vector3(cards.Count * 8, 0, 0);

                gameObject.transform.localPosition = new Vector3(cards.Count * -3.84f, -530, 0);

                cards.Add(card);

                if (!firstDeal)
                {
                    StartCoroutine(CoMoveCards(card));
                }
            }

            if (firstDeal)
            {
                StartCoroutine(CoStartToMoveCards());
            }
        }
    }

    IEnumerator CoStartToMoveCards()
    {
        firstDeal = false;
        for (int i = 0; i < cards.Count; i++)
        {
            // Unity's null check skips cards destroyed before the stagger reaches them.
            if (cards[i])
            {
                cards[i].GetComponent<moveFloatingCard>().Move();
            }

            yield return new WaitForSeconds(0.01f);
        }
    }

    public void CreateCardsDelayed()
    {
        StartCoroutine(CoCreateCardsDelayed());
    }

    IEnumerator CoCreateCardsDelayed()
    {
        GameObject.Find("floatingCards").transform.localPosition = new Vector3(0, -530, 0);

        // Cards start stacked at the local origin with descending sorting order; their final x
        // positions are kept aside for the gather step.
        int order = 57;
        List<int> cardXPositions = new List<int>();

        for (int i = 0; i < GC.deck.Count; i++)
        {
            GameObject card = Instantiate((GameObject)Resources.Load("floatingCard"));
            card.transform.parent = gameObject.transform;
            card.transform.localScale = new Vector3(1, 1, 1);
            card.GetComponent<tk2dSprite>().SortingOrder = order;
            order--;
            cardXPositions.Add(i * 8);
            card.transform.localPosition = new Vector3(0, 0, 0);
            cards.Add(card);
        }

        yield return new WaitForSeconds(1);

        foreach (GameObject card in cards)
        {
            int newX = Random.Range(-400, 400);
            int newY = Random.Range(-150, 150);

            iTween.MoveTo(card, iTween.Hash("x", newX, "y", newY, "z", 0, "islocal", true, "easeType", iTween.EaseType.easeOutBack, "time", 0.5f));

            int zRotation = 0;
            // Cards right of centre tilt negative and cards left of it tilt positive; Random.Range
            // with ints excludes the upper bound.
            if (newX > 0)
            {
                zRotation = Random.Range(-45, 0);
            }
            else
            {
                zRotation = Random.Range(0, 45);
            }

            iTween.RotateTo(card, iTween.Hash("z", zRotation, "islocal", true, "easeType", iTween.EaseType.easeOutSine, "time", 1f));
        }

		AudioController.Play("cardShuffle");

        yield return new WaitForSeconds(1.5f);

        for (int i = 0; i < cards.Count; i++)
        {
            iTween.RotateTo(cards[i], iTween.Hash("z", 0, "islocal", true, "easeType", iTween.EaseType.easeInOutSine, "time", 0.3f));
            iTween.MoveTo(cards[i], iTween.Hash("x", cardXPositions[i], "y", 0, "z", 0, "islocal", true, "easeType", iTween.EaseType.easeInOutSine, "time", 0.3f));
            gameObject.transform.localPosition = new Vector3(i * -3.5f, -530, 0);

            yield return new WaitForSeconds(0.01f);

            // Plays the flip sound on every fourth card, starting with the first.
            if (i % 4 == 0)
            {
                AudioController.Play("cardFlip");
            }

            // Each gathered card starts moving one second after it is placed.
            StartCoroutine(CoMoveCards(cards[i]));
        }
    }

    IEnumerator CoMoveCards(GameObject card)
    {
        yield return new WaitForSeconds(1);

        // Skips the card if it was destroyed during the wait.
        if (card)
        {
            card.GetComponent<moveFloatingCard>().Move();
        }
    }
}
