/*
 * Wand booster that uses the counted-booster behaviour unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMagicWandItem : UIMagicCountItem
{
}
