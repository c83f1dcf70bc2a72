/*
 * Tracks the shown page by storing its name attribute, showing that page and hiding the others.
 * Navigation methods change currentPageName and then call UpdatePages, which activates the current
 * page and its ancestors, recolours the pages root and can select the page in the tree view. Pages
 * are matched by name, so with duplicate names the first match in WidgetPage.allPages wins.
 * AddPage also records each new page on the shared undo stack.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PageManager : MonoBehaviour
{
    public string currentPageName = "";
    public GameObject pagePrefab;
    public GameObject menu;
    public AlrotecInspector inspector;
    public AlrotecUserInputReader alrotecUserInputReader;
    
    // Start is called before the first frame update
    void Start()
    {
        InitPages();
    }

    public void InitPages()
    {
        // The pages root is created before AddPage, which parents the new page under
        // WidgetPagesRoot.pages.
        new WidgetPagesRoot();

        // page - will be created in loading of project if exists
        AddPage();
        GoToFirstPage();
    }

    /// <summary>
    /// When no page carries the stored name, as while currentPageName is still empty, the first
    /// page in the list is returned; null comes back only when there are no pages.
    /// </summary>
    public WidgetPage GetCurrentPage()
    {
        foreach (WidgetPage page in WidgetPage.allPages)
        {
            if (page.GetAttrib(XmlAttrib.nameKey.key) == currentPageName)
            {
                return page;
            }
        }

        // Not found and currentPageName = "" - go to first page
        if (WidgetPage.allPages.Count > 0)
            return WidgetPage.allPages[0];

        Debug.LogWarning("PageManager::GetCurrentPage() - No Pages!!!");
        return null;
    }

    public void SetCurrentPage(WidgetPage _page)
    {
        if (_page == null)
            return;
        currentPageName = _page.GetAttrib(XmlAttrib.nameKey.key);  
    }

    public void UpdateAllPageSize()
    {
        if (WidgetPagesRoot.pages != null && WidgetPagesRoot.pages.boundObject != null)
        {
            foreach (WidgetPage page in WidgetPage.allPages)
            {
                // Each page is stretched to the size of the pages root rect; pages without a bound
                // object are skipped.
                if (page.boundObject != null)
                    page.boundObject.GetComponent<RectTransform>().sizeDelta = new Vector2(WidgetPagesRoot.pages.boundObject.GetComponent<RectTransform>().rect.width,
                                                                                        WidgetPagesRoot.pages.boundObject.GetComponent<RectTransform>().rect.height);
            }
        }
    }

    public WidgetPage AddPage()
    {
        WidgetPage page = new WidgetPage(WidgetPagesRoot.pages);
        GameObject.Find("Panel-Top-Menu").GetComponent<Menu>().UpdateDropDownValues(true);
        List<Widget> list = new List<Widget>();
        list.Add(page);
        StackContainer.StackItem stackItem = new StackContainer.StackItem(StackContainer.ItemType.itCREATED_WIDGET, list);
        // The new page is pushed to the undo stack as a one-item creation entry.
        PanelManager.alrotecStack.AddItem(stackItem);

        if(Widget.selectedWidgets.Count > 0)
        {
            // add page to all link
            foreach (Transform child in inspector.gameObject.transform)
            {
                // Every inspector child holding a PageDropdown gets the new page name appended, so
                // page pickers already on screen include it.
                if (child.transform.Find("PageDropdown") && child.transform.Find("PageDropdown").GetComponent<TMP_Dropdown>())
                {
                    TMP_Dropdown.OptionData pageOption = new TMP_Dropdown.OptionData();
                    pageOption.text = page.GetAttrib(XmlAttrib.nameKey.key);
                    child.transform.Find("PageDropdown").GetComponent<TMP_Dropdown>().options.Add(pageOption);
                }
            }
        }
        // Passing false leaves the tree view selection as it is.
        UpdatePages(false);
        return page;
    }

    public void UpdatePages(bool _setTreeView = true)
    {
        if(WidgetPagesRoot.pages == null || WidgetPagesRoot.pages.boundObject == null)
        {
            Debug.LogWarning("PageManager::UpdatePages() - No WidgetPagesRoot!!!");
            return;
        }


        List<Widget> shownWidgets = new List<Widget>();
        for (int i = 0; i < WidgetPage.allPages.Count; i++)
        {
            if (WidgetPage.allPages[i].GetAttrib(XmlAttrib.nameKey.key) == currentPageName)
            {
                shownWidgets.Add(WidgetPage.allPages[i]);
                WidgetPage.allPages[i].boundObject.SetActive(true);
                WidgetPagesRoot.pages.boundObject.GetComponent<Image>().color = WidgetHelper.StringToColour(WidgetPage.allPages[i].GetAttrib(XmlAttrib.backgroundColourKey.key));

                Widget currentWidget = WidgetPage.allPages[i].parent as Widget;
                // needed for when loading in a project
                if (_setTreeView == true)
                {
                    PanelManager.userInputReader.SetTreeViewItemSelected(WidgetPage.allPages[i], true, false);
                }
                // Walks from the page's parent up to the pages root, activating each ancestor so
                // the current page is not left inside an inactive container.
                while(currentWidget != WidgetPagesRoot.pages)
                {
                    shownWidgets.Add(currentWidget);
                    currentWidget.boundObject.SetActive(true);
                    if(currentWidget != null)
                        currentWidget = currentWidget.parent as Widget;
                }
            }
            else if (!shownWidgets.Contains(WidgetPage.allPages[i]))
            {
                // Ancestors listed after the current page are protected by the check above; ones
                // listed before it are hidden first and then reactivated by the walk.
                WidgetPage.allPages[i].boundObject.SetActive(false);
            }
        }
        if (menu.activeInHierarchy)
        {
            menu.GetComponent<Menu>().UpdatePageDropDown();
        }
    }

    public void GoToPage(string _name, bool _setTreeView = true)
    {
        for (int i = 0; i < WidgetPage.allPages.Count; i++)
        {
            if (WidgetPage.allPages[i].GetAttrib(XmlAttrib.nameKey.key) == _name)
            {
                // An unknown name leaves currentPageName unchanged, so the call then only
                // refreshes the current page.
                currentPageName = _name;
            }
        }
        UpdatePages(_setTreeView);
    }

    public void NextPage()
    {
        Widget wid = Widget.GetWidget(currentPageName);
        // The current page is deselected in the tree view before the name changes, since
        // GetCurrentPage finds it through currentPageName.
        alrotecUserInputReader.SetTreeViewItemSelected(GetCurrentPage(), false, false);

        if (wid == null)
        {
            Debug.LogWarning("PageManager::NextPage() - Could not find current page so default to 1st page");
            GoToFirstPage();
            return;
        }

        int curr_index = wid.index;
        int nextPageIndex = -1;
        string nextPageName = "";
        foreach (WidgetPage page in WidgetPage.allPages)
        {
            // Picks the smallest index above the current one; indices 0, 2 and 5 with current 2
            // give 5, and on the last page nothing changes.
            if (page.index > curr_index)
            {
                if (nextPageIndex == -1 || page.index < nextPageIndex)
                {
                    nextPageIndex = page.index;
                    nextPageName = page.GetAttrib(XmlAttrib.nameKey.key);
                }
            }
        }
        if (nextPageName != "")
            GoToPage(nextPageName);
    }

    public void PrevPage()
    {
        Widget wid = Widget.GetWidget(currentPageName);
        alrotecUserInputReader.SetTreeViewItemSelected(GetCurrentPage(), false, false);

        if (wid == null)
        {
            Debug.LogWarning("PageManager::PrevPage() - Could not find current page so default to 1st page");
            GoToFirstPage();
            return;
        }

        int curr_index = wid.index;
        int prevPageIndex = -1;
        string prevPageName = "";
        foreach (WidgetPage page in WidgetPage.allPages)
        {
            // Mirrors NextPage with the largest index below the current one; indices 0, 2 and 5
            // with current 2 give 0.
            if (page.index < curr_index)
            {
                if (prevPageIndex == -1 || page.index > prevPageIndex)
                {
                    prevPageIndex = page.index;
                    prevPageName = page.GetAttrib(XmlAttrib.nameKey.key);
                }
            }
        }
        if (prevPageName != "")
            GoToPage(prevPageName);
    }

    public void GoToFirstPage()
    {
        // With no pages this does nothing.
        if (WidgetPage.allPages.Count > 0)
        {
            alrotecUserInputReader.SetTreeViewItemSelected(GetCurrentPage(), false, false);
            currentPageName = WidgetPage.allPages[0].GetAttrib(XmlAttrib.nameKey.key);
            UpdatePages();
        }
    }

    public void GoToLastPage()
    {
        if (WidgetPage.allPages.Count > 0)
        {
            alrotecUserInputReader.SetTreeViewItemSelected(GetCurrentPage(), false, false);
            // Last means last in allPages order, not the highest value of the index field used by
            // NextPage and PrevPage.
            currentPageName = WidgetPage.allPages[WidgetPage.allPages.Count - 1].GetAttrib(XmlAttrib.nameKey.key);
            UpdatePages(true);
        }
    }

    public void PageSelectionChange()
    {

    }
}
