/*
 * Shows score and coins by filling a text template that Initialize copies from the label's
 * authored text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CurrenciesView : AView
{
    [SerializeField] private TMP_Text currencyText;
    private string origText;

    protected override Button CancelButton => null;

    public override void Initialize()
    {
        origText = currencyText.text;
    }

    public override void DoShow(object args)
    {
        base.DoShow(args);
    }

    public void UpdateValues(int newScore, int newCoins)
    {
        // Building from the saved copy keeps the tokens for every call. For example, "Score _scr"
        // with 42 becomes "Score 42".
        string t = origText;
        t = t.Replace("_scr", newScore.ToString());
        t = t.Replace("_cns", newCoins.ToString());
        currencyText.text = t;
    }
}
