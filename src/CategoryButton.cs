/*
 * Holds the Category value for a category button.
 */
using UnityEngine;

public class CategoryButton : MonoBehaviour
{
    public Category Category;
}
