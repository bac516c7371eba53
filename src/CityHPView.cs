/*
 * Draws a city's health as a row of sprite parts, plus a coloured flag whose opacity and height
 * follow the health fraction.
 */
using UnityEngine;

public class CityHPView : MonoBehaviour {
    public GameObject[] hpParts;
    public GameObject flagColor;
    public GameObject flag;

    void Start()
    {
    }

    void Update()
    {
    }

    /// <summary>
    /// hpRate is read as a fraction of full health from 0 to 1, and c is the colour used for the
    /// filled parts and the flag.
    /// </summary>
    public void SetHP(float hpRate, Color c)
    {
        // For example, with hpRate 0.45 and 4 parts: fullHP is 1.8, part 0 is fully coloured, part
        // 1 is drawn at alpha 0.8, and parts 2 and 3 are hidden.
        float fullHP = hpRate * hpParts.Length;
        int realFullHP = Mathf.FloorToInt(fullHP);
        float extra = fullHP - realFullHP;
        // The flag never drops below alpha 0.3 while hpRate is at least 0, and it is capped at 1.
        flagColor.GetComponent<SpriteRenderer>().color = new Color(c.r, c.g, c.b, Mathf.Min(hpRate + 0.3f, 1f));
        // The flag rises from height 0 at no health to 0.456 at full health.
        flag.transform.localPosition = new Vector3(-0.006f, hpRate * 0.456f, 0f);
        for (int i = 0; i < hpParts.Length; i++)
        {
            if (i < realFullHP && i >= 0)
            {
                hpParts[i].SetActive(true);
                hpParts[i].GetComponent<SpriteRenderer>().color = c;
            }
            else if(i == realFullHP && extra > 0)
            {
                hpParts[i].SetActive(true);
                float alpha = extra;
                if (alpha > 1f) alpha = 1f;
                else if (alpha < 0f) alpha = 0f;
                hpParts[i].GetComponent<SpriteRenderer>().color = new Color(c.r, c.g, c.b, alpha);
            }
            else
            {
                hpParts[i].SetActive(false);
            }
        }
    }
}
