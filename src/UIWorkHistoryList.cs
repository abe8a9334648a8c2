/*
 * Work history list that keeps UIPreviewImageList behaviour unchanged.
 */
using Zenject;

public class UIWorkHistoryList : UIPreviewImageList
{
}
