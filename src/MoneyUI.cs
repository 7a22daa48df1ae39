/*
 * Writes the PlayerCurrency amount, found in the scene at Awake, into the text field every frame.
 */
using Assets.Src.GridLayout;
using TMPro;
using UnityEngine;

public class MoneyUI : MonoBehaviour
{
    public TextMeshProUGUI money;

    private PlayerCurrency playerCurrency;
    private void Awake()
    {
        playerCurrency = FindObjectOfType<PlayerCurrency>();
    }

    void Update()
    {
        money.text = playerCurrency.CurrentCurrency.ToString();
    }
}
