/*
 * Library tab page that keeps the base UIMainTabPage behaviour unchanged.
 */
using Zenject;


using UnityEngine;
using UnityEngine.UI;

public class UILibraryTabPage : UIMainTabPage
{
}
