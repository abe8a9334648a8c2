/*
 * Image-loading list specialised to UINewsItem views over news item models, with no members of its
 * own.
 */
using UnityEngine;

namespace Briralix.Polygon2d
{
    public class UINewsList : UIImageLoadingList<UINewsItem, NewsModel.NewsItemModel>
    {

    }
}
