/*
 * Asset holding one tower type's settings: TowerUi reads price and sprite, while Tower uses range
 * for its collider radius, and fireRate, in shots per second, and damage for firing.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Tower", menuName = "Scriptable Objects/Tower", order = 1)]
public class ScriptableTower : ScriptableObject
{
    public Sprite SpriteUi;
    public int price = 100;
    public float range = 6;

    [Tooltip("How much currency should be given back (price = 50 sellRatio = 0.7; sellValue = 35)")]
    public float sellRatio = 0.7f;
    [Tooltip("Shots per second")]
    public float fireRate = 2;

    public float damage = 15;
}
