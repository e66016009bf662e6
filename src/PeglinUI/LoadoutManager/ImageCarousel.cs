/*
 * Pages a list of GameObjects so that one page is active at a time and every other element is
 * hidden. There are two paging schemes. Initialize, AddElement and RemoveElement use fixed pages
 * of objectsPerPage elements. CreateCategory stores each page's exclusive end index in
 * _precalculatedPageHigherBounds so that no page spans two categories. ShowPage and
 * SelectFirstVisibleObject pick the scheme by whether that dictionary is empty. The arrow buttons
 * and the controller page actions go through ShowNextPage and ShowPreviousPage, which redraw the
 * page, update the arrows and move focus. When navigableIcons is set, _selectables runs index for
 * index alongside Elements, and the BuildNavigation methods wire explicit Unity navigation from
 * it.
 */
using System;
using System.Collections.Generic;
using PeglinUI.ControllerSupport;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.LoadoutManager
{
    public class ImageCarousel : MonoBehaviour
    {
        /// <summary>
        /// In the fixed scheme this is the exact page size; in the category scheme it is the
        /// largest page size. BuildNavigationFixed also uses it as the block size that vertical
        /// links may not cross.
        /// </summary>
        [Header("Parameters")] public int objectsPerPage = 5;
        /// <summary>
        /// The index offset between an element and the one directly above or below it when
        /// navigation links are built.
        /// </summary>
        public int iconsPerRow = 7;
        public bool navigableIcons;
        public bool connectElementsToPageChange;
        public int currentPage;
        [Header("Scene refs")] public Button upArrow;
        public Button downArrow;

        public GameObject selectableParentEntity;
        public Image controllerButtonImageUp;
        public Image controllerButtonImageDown;
        public TextMeshProUGUI categoryText;

        /// <summary>
        /// In the fixed scheme this is ((count-1)/objectsPerPage)+1, so 12 elements at 5 per page
        /// give 11/5+1 = 3. In the category scheme it is the number of precalculated pages, and it
        /// is 0 after ClearCategories.
        /// </summary>
        private int _maxPages;
        /// <summary>
        /// Filled only when navigableIcons is set. Entry i must be the Selectable of Elements[i],
        /// because the navigation builders index both lists the same way.
        /// </summary>
        private List<Selectable> _selectables = new List<Selectable>();
        private List<GameObject> _elements;
        public List<GameObject> elements => _elements;
        public List<GameObject> Elements => _elements;
        private Player _player;
        private readonly List<GameObject> _currentlyVisibleElements = new List<GameObject>();
        private SelectableObjectContainer _selectableObjectContainer;
        private List<string> _categoryNames = new List<string>();
        /// <summary>
        /// Cumulative exclusive end index of each category within Elements, paired by position with
        /// _categoryNames; categories of 7 and then 3 icons give [7, 10].
        /// </summary>
        private List<int> _categoryIndexBounds = new List<int>();
        /// <summary>
        /// Maps a page number to its exclusive end index: page p covers [bounds[p-1], bounds[p]),
        /// and page 0 starts at 0.
        /// </summary>
        private Dictionary<int, int> _precalculatedPageHigherBounds = new Dictionary<int, int>();

        private void OnEnable()
        {
            _player = ReInput.players.GetPlayer(0);
            _selectableObjectContainer = GetComponentInChildren<SelectableObjectContainer>();
            ControllerInputManager.OnInputTypeChanged += InputTypeChanged;
            upArrow.onClick.AddListener(ShowPreviousPage);
            downArrow.onClick.AddListener(ShowNextPage);
            // Runs once on enable so the hint images match the current input type without waiting
            // for a change event.
            InputTypeChanged();
        }

        private void OnDisable()
        {
            ControllerInputManager.OnInputTypeChanged -= InputTypeChanged;
            upArrow.onClick.RemoveListener(ShowPreviousPage);
            downArrow.onClick.RemoveListener(ShowNextPage);
        }

        private void Update()
        {
            // With pointer input none of the hint or page-button handling runs, and the hints keep
            // the state InputTypeChanged last gave them.
            if (ControllerInputManager.IsPointerBased) return;
            var c = false;
            // c is set when the focused object is one of the elements; this check only happens for
            // navigable icons.
            if (navigableIcons)
            {
                foreach (var item in Elements)
                {
                    if (EventSystem.current.currentSelectedGameObject == item)
                    {
                        c = true;
                        break;
                    }
                }
            }

            // Hints and controller page flips work only while focus is on the parent entity or on
            // one of the elements; in every other case both hints are hidden.
            if (EventSystem.current.currentSelectedGameObject == selectableParentEntity || c)
            {
                if (controllerButtonImageUp != null)
                {
                    controllerButtonImageUp.gameObject.SetActive(upArrow.gameObject.activeInHierarchy);
                }

                if (controllerButtonImageDown != null)
                {
                    controllerButtonImageDown.gameObject.SetActive(downArrow.gameObject.activeInHierarchy);
                }

                //Page flipping
                if (_player.GetButtonDown("CatalogPageLeft") && currentPage > 0)
                {
                    ShowPreviousPage();
                }
                else if (_player.GetButtonDown("CatalogPageRight") && currentPage < _maxPages)
                {
                    ShowNextPage();
                }
            }
            else
            {
                if (controllerButtonImageUp != null)
                {
                    controllerButtonImageUp.gameObject.SetActive(false);
                }

                if (controllerButtonImageDown != null)
                {
                    controllerButtonImageDown.gameObject.SetActive(false);
                }
            }

            // BuildNavigationFixed points each page's first and last element at the arrows, so
            // focus landing on an arrow is turned into a page change here.
            if (connectElementsToPageChange)
            {
                if (EventSystem.current.currentSelectedGameObject == upArrow.gameObject)
                {
                    ShowPreviousPage();
                    // ShowPreviousPage has already decremented currentPage, so this is the last
                    // index of the new page, and it replaces the first-element focus that
                    // ShowPreviousPage set; leaving page 2 at 5 per page selects 5*(1+1)-1 = 9.
                    EventSystem.current.SetSelectedGameObject(_elements[objectsPerPage * (currentPage + 1) - 1]);
                }
                else if (EventSystem.current.currentSelectedGameObject == downArrow.gameObject)
                {
                    // ShowNextPage moves focus to the new page's first element, which takes it off
                    // the arrow.
                    ShowNextPage();
                }
            }
        }


        /// <summary>
        /// A hint is shown only with controller input, an active arrow and focus on the parent
        /// entity; unlike Update, focus on an element does not count here.
        /// </summary>
        private void InputTypeChanged()
        {
            if (controllerButtonImageUp != null)
            {
                controllerButtonImageUp.gameObject.SetActive(
                    !ControllerInputManager.IsPointerBased &&
                    upArrow.gameObject.activeInHierarchy &&
                    EventSystem.current.currentSelectedGameObject == selectableParentEntity);
            }

            if (controllerButtonImageDown != null)
            {
                controllerButtonImageDown.gameObject.SetActive(
                    !ControllerInputManager.IsPointerBased &&
                    downArrow.gameObject.activeInHierarchy &&
                    EventSystem.current.currentSelectedGameObject == selectableParentEntity);
            }
        }

        /// <summary>
        /// Sets up the fixed scheme. It destroys the current elements, keeps the passed list itself
        /// as Elements, hides each icon and shows page 0. A null list becomes an empty list with
        /// one page; an empty list also gives one page, since (0-1)/5 truncates to 0. Category
        /// state is not reset, so call ClearCategories first if categories were created.
        /// </summary>
        public void Initialize(List<GameObject> icons, bool autoNav = false)
        {
            ClearInternalContainers();
            if (icons != null)
            {
                _elements = icons;
                //-1 to make it fit within 5 icon boundary
                _maxPages = ((icons.Count - 1) / objectsPerPage) + 1;
            }
            else
            {
                _elements = new List<GameObject>();
                _maxPages = 1;
            }

            // Starting on page 0 means the up arrow is hidden, and the down arrow appears only
            // when there is more than one page.
            upArrow.gameObject.SetActive(false);
            downArrow.gameObject.SetActive(_maxPages != 1);
            foreach (var icon in Elements)
            {
                icon.SetActive(false);
                if (navigableIcons)
                {
                    // This looks in children, whereas CreateCategory and AddElement take the
                    // Selectable from the element itself.
                    _selectables.Add(icon.GetComponentInChildren<Selectable>());
                }
            }

            if (navigableIcons)
            {
                BuildNavigation(autoNav);
            }

            currentPage = 0;
            ShowPage(0);
        }

        //Call this before re-initializing this
        public void ClearCategories()
        {
            // CreateCategory appends to the bounds, names and page dictionary, so stale entries
            // left here would shift every new category's indices.
            ClearElements();
            if (_selectableObjectContainer == null)
            {
                _selectableObjectContainer = GetComponent<SelectableObjectContainer>();
            }

            _selectableObjectContainer.selectableObject = null;
            _selectables.Clear();
            _categoryIndexBounds.Clear();
            _categoryNames.Clear();
            _precalculatedPageHigherBounds.Clear();
            _maxPages = 0;
        }

        /// <summary>
        /// Destroys every element GameObject and empties the list; if the list is null it becomes
        /// an empty list instead.
        /// </summary>
        public void ClearElements()
        {
            if (Elements == null)
            {
                _elements = new List<GameObject>();
                return;
            }

            foreach (var icon in Elements)
            {
                Destroy(icon);
            }

            Elements.Clear();
        }

        /// <summary>
        /// Adds the page entries for one category. lastPage is the last existing page number (-1 if
        /// there are none), lastIndex is the category's start index and listSize is its count. At 5
        /// per page, a first category of 7 gives 0→5 and 1→7; a second category of 3 (lastPage 1,
        /// lastIndex 7) gives 2→10.
        /// </summary>
        private void PrecalculatePages(int lastPage, int lastIndex, int listSize)
        {
            // A category that fits on one page gets a single page ending at lastIndex+listSize; an
            // empty category gets a page whose end equals its start.
            if (listSize <= objectsPerPage)
            {
                _precalculatedPageHigherBounds.Add(lastPage + 1, listSize + lastIndex);
                return;
            }

            if (lastPage < -1)
            {
                return;
            }

            var remainingListSize = listSize;
            var pageCounter = lastPage;
            // The running end starts at the previous page's end, which equals this category's
            // start because every category's last page ends exactly on its bound.
            var sum = lastPage == -1 ? 0 : _precalculatedPageHigherBounds[lastPage];
            while (remainingListSize > 0)
            {
                // The final page takes the remainder, and remainingListSize drops to zero or
                // below, which ends the loop.
                var increment = remainingListSize >= objectsPerPage ? objectsPerPage : remainingListSize;
                _precalculatedPageHigherBounds.Add(++pageCounter, sum + increment);
                sum += increment;
                remainingListSize -= objectsPerPage;
            }
        }

        /// <summary>
        /// Appends a category's icons after the existing ones, adds its pages, sets _maxPages to
        /// the page count and shows page 0. Navigation is not built here.
        /// </summary>
        public void CreateCategory(List<GameObject> icons, string categoryName)
        {
            if (Elements == null)
            {
                _elements = new List<GameObject>();
            }

            //determine the new MaxPageHereBound, assign it
            int newIndex = 0;
            if (_categoryIndexBounds.Count > 0)
            {
                // The new category starts where the previous one ended.
                newIndex = _categoryIndexBounds[_categoryIndexBounds.Count - 1];
            }

            _categoryIndexBounds.Add(icons.Count + newIndex);


            //Precalculate the pages
            if (_precalculatedPageHigherBounds.Count > 0)
            {
                // The keys run from 0 to Count-1, so Count-1 is the last page number.
                PrecalculatePages(_precalculatedPageHigherBounds.Count - 1, newIndex, icons.Count);
            }
            else
            {
                PrecalculatePages(-1, 0, icons.Count);
            }

            _categoryNames.Add(categoryName);
            Elements.AddRange(icons);
            _maxPages = _precalculatedPageHigherBounds.Count;
            foreach (var icon in icons)
            {
                icon.SetActive(false);
                if (navigableIcons)
                {
                    _selectables.Add(icon.GetComponent<Selectable>());
                }
            }

            currentPage = 0;
            ResolveArrowState();
            ShowPage(0);
        }

        private void ClearInternalContainers()
        {
            if (Elements != null)
            {
                ClearIcons();
            }
            else
            {
                _elements = new List<GameObject>();
            }

            _selectableObjectContainer = GetComponentInChildren<SelectableObjectContainer>();
            _selectables.Clear();
        }

        /// <summary>
        /// autoNav hands neighbour choice to Unity's automatic navigation; otherwise links are
        /// built for fixed-size pages.
        /// </summary>
        public void BuildNavigation(bool autoNav = false)
        {
            if (autoNav)
            {
                BuildNavigationAuto();
            }
            else
            {
                BuildNavigationFixed();
            }
        }

        /// <summary>
        /// Left and right chain all selectables in order, across page edges as well. Up and down
        /// link i to i∓iconsPerRow only when both fall in the same objectsPerPage block. At 10 per
        /// page and 5 per row, 17 links up to 12, but 12 gets no link up to 7 because 7/10 = 0
        /// while 12/10 = 1. At 5 per page and 7 per row there are no vertical links at all.
        /// </summary>
        private void BuildNavigationFixed()
        {
            //SelectOnLeft, SelectOnRight, SelectOnUp, SelectOnDown

            //Build mode based on amount of entities per row
            for (var i = 0; i < _selectables.Count; i++)
            {
                var navMode = new Navigation { mode = Navigation.Mode.Explicit };
                if (_selectables.Count > i + 1)
                {
                    navMode.selectOnRight = _selectables[i + 1];
                }

                if (i > 0)
                {
                    navMode.selectOnLeft = _selectables[i - 1];
                }

                if (i - iconsPerRow >= 0 && (i - iconsPerRow) / objectsPerPage == i / objectsPerPage)
                {
                    navMode.selectOnUp = _selectables[i - iconsPerRow];
                }

                if (i + iconsPerRow < _selectables.Count && (i + iconsPerRow) / objectsPerPage == i / objectsPerPage)
                {
                    navMode.selectOnDown = _selectables[i + iconsPerRow];
                }

                _selectables[i].navigation = navMode;
            }

            // This rewrites the page edges. The last element of each page, except the final
            // selectable, sends right and down to downArrow and keeps its left and up links. The
            // first element of every page after the first sends left and up to upArrow and keeps
            // its right and down links.
            if (connectElementsToPageChange && _selectables.Count > 0)
            {
                //Start End Pages
                var i = objectsPerPage - 1;
                while (i < _selectables.Count - 1)
                {
                    Navigation modeEnd = new Navigation { mode = Navigation.Mode.Explicit };
                    modeEnd.selectOnRight = downArrow;
                    modeEnd.selectOnDown = downArrow;
                    modeEnd.selectOnLeft = _selectables[i].navigation.selectOnLeft;
                    modeEnd.selectOnUp = _selectables[i].navigation.selectOnUp;
                    _selectables[i].navigation = modeEnd;
                    i += objectsPerPage;
                }

                var j = objectsPerPage;
                while (j < _selectables.Count)
                {
                    Navigation modeStart = new Navigation { mode = Navigation.Mode.Explicit };
                    modeStart.selectOnLeft = upArrow;
                    modeStart.selectOnUp = upArrow;
                    modeStart.selectOnRight = _selectables[j].navigation.selectOnRight;
                    modeStart.selectOnDown = _selectables[j].navigation.selectOnDown;
                    _selectables[j].navigation = modeStart;
                    j += objectsPerPage;
                }
            }
        }

        /// <summary>
        /// Automatic mode lets Unity choose neighbours from the layout, with no page limits.
        /// </summary>
        public void BuildNavigationAuto()
        {
            for (var i = 0; i < _selectables.Count; i++)
            {
                var navMode = new Navigation { mode = Navigation.Mode.Automatic };
                _selectables[i].navigation = navMode;
            }
        }

        //Call this AFTER precalculation of pages
        public void BuildNavigationPreprocessedPages()
        {
            for (var j = 0; j < _precalculatedPageHigherBounds.Count; j++)
            {
                var lastPage = j == 0 ? 0 : _precalculatedPageHigherBounds[j - 1];
                var pageEnd = _precalculatedPageHigherBounds[j];
                for (var i = lastPage; i < pageEnd; i++)
                {
                    // truePageSize is smaller than iconsPerRow only when fewer than iconsPerRow
                    // elements remain up to the page end, so a down link exists only while
                    // i+iconsPerRow stays inside the page. For page [0,12) with 5 per row, i=3
                    // links down to 8, while i=8 (size 4, and 12<12 is false) gets no down link
                    // but links up to 3.
                    var truePageSize = pageEnd - i < iconsPerRow ? pageEnd - i : iconsPerRow;
                    var navMode = new Navigation { mode = Navigation.Mode.Explicit };
                    if (pageEnd > i + 1)
                    {
                        navMode.selectOnRight = _selectables[i + 1];
                    }

                    if (i > lastPage)
                    {
                        navMode.selectOnLeft = _selectables[i - 1];
                    }

                    if (i - truePageSize >= lastPage && i - iconsPerRow >= 0)
                    {
                        navMode.selectOnUp = _selectables[i - iconsPerRow];
                    }

                    if (i + truePageSize < pageEnd)
                    {
                        navMode.selectOnDown = _selectables[i + iconsPerRow];
                    }

                    _selectables[i].navigation = navMode;
                }
            }
        }


        /// <summary>
        /// Does nothing on the last page; otherwise it advances, redraws and puts focus on the new
        /// page's first element.
        /// </summary>
        private void ShowNextPage()
        {
            if (currentPage == _maxPages - 1)
            {
                return;
            }

            // The increment happens inside the Clamp argument, and the clamp keeps the result
            // within 0.._maxPages-1.
            currentPage = Mathf.Clamp(++currentPage, 0, _maxPages - 1);
            ShowPage(currentPage);
            ResolveArrowState();
            SelectFirstVisibleObject();
        }

        private void ShowPreviousPage()
        {
            if (currentPage == 0)
            {
                return;
            }

            currentPage = Mathf.Clamp(--currentPage, 0, _maxPages - 1);
            ShowPage(currentPage);
            ResolveArrowState();
            SelectFirstVisibleObject();
        }

        /// <summary>
        /// With pointer input this returns unless forceNonPointerBased is false. In the category
        /// scheme a page's first element sits at the previous page's end index; in the fixed scheme
        /// it is at objectsPerPage*currentPage.
        /// </summary>
        public void SelectFirstVisibleObject(bool forceNonPointerBased = true)
        {
            if (ControllerInputManager.IsPointerBased & forceNonPointerBased)
            {
                return;
            }

            if (_precalculatedPageHigherBounds.Count > 0)
            {
                EventSystem.current.SetSelectedGameObject(currentPage == 0
                    ? Elements[0]
                    : Elements[_precalculatedPageHigherBounds[currentPage - 1]]);
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(Elements[objectsPerPage * currentPage]);
            }
        }

        /// <summary>
        /// Fixed scheme: it jumps to the last page so the new element is visible, then rebuilds
        /// fixed navigation.
        /// </summary>
        public void AddElement(GameObject element)
        {
            Elements.Add(element);
            if (navigableIcons)
            {
                _selectables.Add(element.GetComponent<Selectable>());
            }

            _maxPages = ((Elements.Count - 1) / objectsPerPage) + 1;
            ShowPage(_maxPages - 1);
            ResolveArrowState();
            if (navigableIcons)
            {
                BuildNavigation();
            }
        }

        /// <summary>
        /// The removed object is not destroyed. currentPage is pulled back if its page no longer
        /// exists: with 11 elements at 5 per page on page 2, removing one leaves 10, so _maxPages
        /// becomes 2 and currentPage becomes 1.
        /// </summary>
        public void RemoveElement(GameObject elem)
        {
            Elements.Remove(elem);
            if (navigableIcons)
            {
                _selectables.Remove(elem.GetComponent<Selectable>());
            }

            _maxPages = ((Elements.Count - 1) / objectsPerPage) + 1;
            if (currentPage >= _maxPages)
            {
                currentPage = _maxPages - 1;
            }

            ShowPage(currentPage);
            ResolveArrowState();
            if (navigableIcons)
            {
                BuildNavigation();
            }
        }

        /// <summary>
        /// Only empties the list; the objects are not destroyed, and _selectables, _maxPages and
        /// currentPage stay as they were.
        /// </summary>
        public void RemoveAllElements()
        {
            Elements.Clear();
        }

        /// <summary>
        /// Hides every non-null element, then activates the chosen page's range and records it in
        /// _currentlyVisibleElements.
        /// </summary>
        public void ShowPage(int page)
        {
            if (Elements == null)
            {
                _elements = new List<GameObject>();
            }

            foreach (var element in Elements)
            {
                if (element != null)
                {
                    element.SetActive(false);
                }
            }

            _currentlyVisibleElements.Clear();
            int minElement;
            int maxElement;
            if (_precalculatedPageHigherBounds.Count == 0)
            {
                //Determine the range of elements to display.
                minElement = Mathf.Clamp(page * objectsPerPage, 0, Elements.Count - 1);
                maxElement = minElement + objectsPerPage >= Elements.Count
                    ? Elements.Count
                    : minElement + objectsPerPage;
            }
            else
            {
                if (page == 0)
                {
                    minElement = 0;
                    maxElement = _precalculatedPageHigherBounds[0];
                }
                else
                {
                    minElement = _precalculatedPageHigherBounds[page - 1];
                    maxElement = _precalculatedPageHigherBounds[page];
                }
            }

            // On this early return, neither the label, currentPage nor the arrows are updated.
            if (minElement < 0)
            {
                return;
            }

            // The label comes from the first category whose end bound exceeds minElement: bounds
            // [7, 10] with minElement 7 pick the second name. With no categories, categoryText is
            // left untouched.
            for (int i = 0; i < _categoryIndexBounds.Count; i++)
            {
                if (minElement < _categoryIndexBounds[i])
                {
                    categoryText.text = _categoryNames[i];
                    break;
                }
            }

            //Fill in the relevant Icons
            for (var i = minElement; i < maxElement; i++)
            {
                var icon = Elements[i];
                icon.gameObject.SetActive(true);
                _currentlyVisibleElements.Add(icon);
            }

            if (_selectableObjectContainer == null)
            {
                _selectableObjectContainer = GetComponent<SelectableObjectContainer>();
            }

            if (_selectableObjectContainer != null)
            {
                // Points the container at the page's first element.
                _selectableObjectContainer.selectableObject = minElement < Elements.Count ? Elements[minElement] : null;
            }

            // currentPage follows the argument, so a direct call such as AddElement's also moves
            // the current page.
            currentPage = page;
            ResolveArrowState();
        }

        /// <summary>
        /// Does the same as ClearElements, except that a null list stays null.
        /// </summary>
        private void ClearIcons()
        {
            if (Elements == null)
            {
                return;
            }

            foreach (var icon in Elements)
            {
                Destroy(icon);
            }

            Elements.Clear();
        }

        /// <summary>
        /// The up arrow is hidden on page 0 and the down arrow on the last page; with _maxPages 0
        /// the last-page test compares against -1, so the down arrow stays shown.
        /// </summary>
        public void ResolveArrowState()
        {
            upArrow.gameObject.SetActive(currentPage != 0);
            downArrow.gameObject.SetActive(currentPage != _maxPages - 1);
        }
    }
}
