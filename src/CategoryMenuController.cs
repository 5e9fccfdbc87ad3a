using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Screen for picking three categories; the order of the clicks is kept, since the first two
/// choose the characters offered next. It reports through the handlers.
/// </summary>
public class CategoryMenuController : MonoBehaviour
{
    private const int CategoriesToSelect = 3;

    [SerializeField]
    private Button _confirmButton;

    private readonly List<Category> _selectedCategories = new List<Category>();

    public Action SelectionCancelationHandler { get; set; }
    public Action<Category[]> CategoriesSelectedHandler { get; set; }

    private void Start()
    {
        _confirmButton.interactable = false;
    }

    /// <summary>
    /// A click selects the category, or deselects it when already selected; no more than three can
    /// be selected.
    /// </summary>
    public void OnCategoryClicked(Category category)
    {
        if (_selectedCategories.Contains(category))
        {
            _selectedCategories.Remove(category);
        }
        else if (_selectedCategories.Count < CategoriesToSelect)
        {
            _selectedCategories.Add(category);
        }
        _confirmButton.interactable = _selectedCategories.Count == CategoriesToSelect;
    }

    public void OnConfirmButtonClicked()
    {
        if (_selectedCategories.Count == CategoriesToSelect)
        {
            CategoriesSelectedHandler?.Invoke(_selectedCategories.ToArray());
        }
    }

    public void OnBackButtonClicked()
    {
        SelectionCancelationHandler?.Invoke();
    }
}
