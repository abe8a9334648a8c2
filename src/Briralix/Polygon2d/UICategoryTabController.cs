/*
 * Builds and switches category tabs: each category gets a page cloned into the pages root and a
 * button cloned into the buttons root, both stored under the category id. Templates come from the
 * serialized _categories list when an entry's name matches the id, otherwise from the base page
 * and button. Pressing a button logs analytics and calls SelectPage, which hides the current pair,
 * resets the shared scroll view to the top, shows the new pair, brings its button into view and
 * passes the new list type to the category scroll rect. Initialize's coroutine chooses the first
 * page one frame later, so categories added before then can be selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

namespace Briralix.Polygon2d
{
    public class UICategoryTabController : MonoBehaviour
    {
        /// <summary>
        /// Inspector entry that maps a category to its own page and button templates.
        /// </summary>
        [Serializable]
        class Category
        {
            public string GetName()
            {
                // A mode other than None wins over the text name, so such entries match the id the
                // enum AddCategory overload builds from mode.ToString(); with neither set the name
                // is empty.
                if (mode != GameEnums.ImageListMode.None)
                    return mode.ToString();
                if (!string.IsNullOrEmpty(name))
                    return name;
                return string.Empty;
            }

            public UICategoryTabPageWithPool GetPage()
            {
                return page;
            }

            public UICategoryTabButton GetButton()
            {
                return button;
            }

            [SerializeField]  GameEnums.ImageListMode mode;
            [SerializeField]  string name;
            [SerializeField]  UICategoryTabPageWithPool page;
            [SerializeField]  UICategoryTabButton button;
        }

        /// <summary>
        /// Id of the selected page; null until the first SelectPage.
        /// </summary>
        public string GetCurrentCategory
        {
            get { return _currentCategory; }
        }

        /// <summary>
        /// Both dictionaries use the same keys, because every call that creates a page also creates
        /// its button, so SelectPage can index both by one id.
        /// </summary>
        private readonly Dictionary<string, UICategoryTabPageWithPool> _pages = new Dictionary<string, UICategoryTabPageWithPool>();
        private readonly Dictionary<string, UICategoryTabButton> _buttons = new Dictionary<string, UICategoryTabButton>();

        [SerializeField] ScrollRect _scrollView;
        [SerializeField] RectTransform _buttonsRoot;
        [SerializeField] ScrollRectEnsureVisible _buttonsEnsure;
        [SerializeField] RectTransform _pagesRoot;

        [SerializeField] UICategoryTabPageWithPool _basePage;
        [SerializeField] UICategoryTabButton _baseButton;
        [SerializeField] UICategoryScrollRect _categoryScrollRect;
        [SerializeField] List<Category> _categories;

        [Inject] readonly CoroutineManager _coroutineManager;
        string _currentCategory;

        float _lastPosition = -1;


        public void Initialize()
        {
            _coroutineManager.StartCoroutine(InitializeCoroutine());
        }

        System.Collections.IEnumerator InitializeCoroutine()
        {
            yield return null;

            // Prefers the category stored in RuntimeGameConfig.CategoryItemKey, waiting for end of
            // frame before selecting it; otherwise selects whichever page the dictionary
            // enumerates first, and with no pages does nothing.
            if (!string.IsNullOrEmpty(RuntimeGameConfig.CategoryItemKey) && _pages.ContainsKey(RuntimeGameConfig.CategoryItemKey))
            {
                yield return new WaitForEndOfFrame();
                SelectPage(RuntimeGameConfig.CategoryItemKey);
            }
            else if(_pages.Count > 0)
            {
                SelectPage(_pages.First().Key);
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated id, so this overload expects each id once; the List
        /// overload below reinitializes an existing page instead.
        /// </summary>
        public void AddCategory(string categoryId, string categoryName, Dictionary<string, ImageModel> items, Action<bool> callback)
        {
            var page = CreatePage(categoryId);
            page.Initialize(categoryId, items, _scrollView, callback);
            _pages.Add(categoryId, page);

            var button = CreateButton(categoryId, categoryName);
            _buttons.Add(categoryId, button);
        }

        public void AddCategory(GameEnums.ImageListMode categoryId, string categoryName, List<string> items, Action<bool> callback)
        {
            // Uses the enum name as the id, so it matches Category entries whose mode is set.
            AddCategory(categoryId.ToString(), categoryName, items, callback);
        }

        public void AddCategory(string categoryId, string categoryName, List<string> items, Action<bool> callback)
        {
            if(!_pages.ContainsKey(categoryId))
            {
                var page = CreatePage(categoryId);   
                page.Initialize(categoryId, items, _scrollView, callback);
                _pages.Add(categoryId, page);

                var button = CreateButton(categoryId, categoryName);
                _buttons.Add(categoryId, button);
            }
            else
            {
                // Repeated id: the existing page and button are kept and the page only receives
                // the new items.
                _pages[categoryId].Initialize(categoryId, items, _scrollView, callback);
            }
        }

        private UICategoryTabPageWithPool CreatePage(string categoryId)
        {
            var page = Instantiate(GetPageBase(categoryId), _pagesRoot).GetComponent<UICategoryTabPageWithPool>();
            page.name = categoryId;
            // Clones start hidden; SelectPage shows them.
            page.gameObject.SetActive(false);

            return page;
        }

        private UICategoryTabButton CreateButton(string categoryId, string categoryName)
        {
            var button = Instantiate(GetButtonBase(categoryId), _buttonsRoot).GetComponent<UICategoryTabButton>();
            button.name = categoryId;
            button.gameObject.SetActive(true);
            // The lambda captures categoryId, so each button selects its own page.
            button.Initialize(categoryName, () =>
            {
                AnalyticsManager.LogCategoryTapped(categoryId);
                SelectPage(categoryId);
            });

            return button;
        }

        private UICategoryTabButton GetButtonBase(string categoryId)
        {
            var button = _baseButton;
            // Falls back to _baseButton when no Category entry has this name; when several match,
            // the first wins.
            if (_categories.Any(i => i.GetName() == categoryId))
            {
                button = _categories.First(i => i.GetName() == categoryId).GetButton();
            }

            return button;
        }

        private UICategoryTabPageWithPool GetPageBase(string categoryId)
        {
            var page = _basePage;
            if (_categories.Any(i => i.GetName() == categoryId))
            {
                page = _categories.First(i => i.GetName() == categoryId).GetPage();
            }

            return page;
        }

        void SelectPage(string categoryId)
        {
            // Unknown ids and the already current id are ignored, so tapping the active tab only
            // logs the tap.
            if (_pages.ContainsKey(categoryId) && categoryId != _currentCategory)
            {
                AnalyticsManager.LogShowCategory(categoryId);
                // Skipped on the first selection, when nothing is current yet.
                if(!string.IsNullOrEmpty(_currentCategory))
                {
                    _pages[_currentCategory].Deactivate();
                    _buttons[_currentCategory].Deactivate();
                }
                // All pages share one scroll view, so its content is marked for layout rebuild and
                // the view jumps to the top (normalized 1 is the top).
                LayoutRebuilder.MarkLayoutForRebuild(_scrollView.content);
                _scrollView.verticalNormalizedPosition = 1;
                _pages[categoryId].Activate();
                _buttons[categoryId].Activate();

                // Scrolls the button bar so the chosen tab's RectTransform is in view.
                _buttonsEnsure.ScrollToItem(_buttons[categoryId].Content, false);

                _currentCategory = categoryId;

                // This also fires an end-drag signal for the new list through
                // UICategoryScrollRect.SetListType.
                _categoryScrollRect.SetListType(categoryId);
            }
        }
    }
}
