/*
 * Runs a paged help modal where one entry of pages is active at a time, with a "current/total"
 * counter and prev/next buttons hidden at the ends. ShowModal resets to page 0 and must run before
 * navigating. The step methods move one page and refresh the text and buttons, and the OrClose
 * variants close the modal instead when already on the last or first page.
 */
using Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HowToPlayController : MonoBehaviour
{
    public GameObject howToPlayContainer;

    public GameObject[] pages;

    public TMP_Text pageText;

    public GameObject prevButton;

    public GameObject nextButton;

    /// <summary>
    /// Index of the visible page, kept within 0 to pages.Length - 1.
    /// </summary>
    private int _activePage;

  
    public void ShowModal()
    {
        howToPlayContainer.SetActive(value: true);
        GameObject[] array = pages;
        foreach (GameObject obj in array)
        {
            obj.SetActive(value: false);
        }
        // pages must have at least one entry.
        pages[0].SetActive(value: true);
        _activePage = 0;
        prevButton.SetActive(value: false);
        UpdatePageText();
        UpdateButtons();
    }

    public void NextButtonClicked()
    {
        if (_activePage < pages.Length - 1)
        {
            pages[_activePage].SetActive(value: false);
            _activePage++;
            pages[_activePage].SetActive(value: true);
            UpdatePageText();
            UpdateButtons();
        }
    }

    /// <summary>
    /// For example, with 4 pages this closes on index 3 and otherwise moves forward.
    /// </summary>
    public void NextButtonOrClose()
    {
        if (_activePage >= pages.Length - 1)
        {
            CloseModal();
        }
        else
        {
            NextButtonClicked();
        }
    }

    public void PrevButtonClicked()
    {
        if (_activePage > 0)
        {
            pages[_activePage].SetActive(value: false);
            _activePage--;
            pages[_activePage].SetActive(value: true);
            UpdatePageText();
            UpdateButtons();
        }
    }

    public void PrevButtonOrClose()
    {
        if (_activePage <= 0)
        {
            CloseModal();
        }
        else
        {
            PrevButtonClicked();
        }
    }

    private void UpdatePageText()
    {
        // Shown 1-based: index 0 of 4 pages reads "1/4".
        pageText.text = $"{_activePage + 1}/{pages.Length}";
    }

    private void UpdateButtons()
    {
        // With a single page, both buttons end up hidden.
        if (_activePage >= pages.Length - 1)
        {
            nextButton.SetActive(value: false);
        }
        else
        {
            nextButton.SetActive(value: true);
        }
        if (_activePage == 0)
        {
            prevButton.SetActive(value: false);
        }
        else
        {
            prevButton.SetActive(value: true);
        }
    }

    public void CloseModal()
    {
        howToPlayContainer.SetActive(value: false);
    }
}
