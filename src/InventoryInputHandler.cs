using UnityEngine;

/// <summary>
/// All the inputs from inventory go through here, then this transmits to its owner for further processing.
/// </summary>
public class InventoryInputHandler : MonoBehaviour
{   
	/// <summary>
	/// Invoked to close item info panel.
	/// </summary>
	/// <returns>None.</returns>
	public void CloseItemInfo()
    {
		// The events are raised with no null check, so the owner must subscribe before these
		// handlers can be called. Otherwise a NullReferenceException is thrown.
		CloseItemInfoEvent();
    }

	/// <summary>
	/// Invoked to try to put on covenient clothes.
	/// </summary>
	/// <returns>None.</returns>
	public void PutOn()
    {
		// Each public method only raises its matching event. That keeps it usable as a UI button
		// or trigger target while all the logic stays in the owner.
		PutOnEvent();
    }

	/// <summary>
	/// Invoked to put off all of the clothes.
	/// </summary>
	/// <returns>None.</returns>
	public void PutOff()
    {
		PutOffEvent();
    }
	
	/// <summary>
	/// Invoked when an equipped item is chosen.
	/// </summary>
	/// <param name="itemIndex">Item's index.</param>
	/// <returns>None.</returns>
	public void ChooseEquippedItem(int itemIndex)
    {
		// The index is passed through unchanged. Its meaning and range are up to the subscriber.
		ChooseEquippedItemEvent(itemIndex);
    }

	/// <summary>
	/// Invoked during dragging of items to show which items are draging now.
	/// </summary>
	/// <param name="itemIndex">Item's index.</param>
	/// <returns>None.</returns>
	public void DragingEquippedItem(int itemIndex)
    {
		// This is raised for each drag update, not once, so subscribers should keep their work
		// light.
		DragingEquippedItemEvent(itemIndex);
    }

	/// <summary>
	/// Event triggered when player has ended the dragging process of a currently equipped item.
	/// </summary>
	/// <returns>None.</returns>
	public void DragEndForEquippedItem(int itemIndex)
    {
		// This pairs with the dragging event for the same item index and marks where that drag
		// ends.
		DragEndForEquippedItemEvent(itemIndex);
    }

	/// <summary>
	/// Open info button handler.
	/// </summary>
	/// <returns>None.</returns>
	public void InfoButton()
    {
		InfoButtonEvent();
	}

	/// <summary>
	/// Change genius button handler.
	/// </summary>
	/// <returns>None.</returns>
	public void ChangeGenius()
    {
		ChangeGeniusEvent();
	}

	/// <summary>
	/// Back button handler.
	/// </summary>
	/// <returns>None.</returns>
	public void BackButton()
    {
		BackButtonEvent();
    }

	/// <summary>
	/// Right (next genius) arrow button handler.
	/// </summary>
	/// <returns>None.</returns>
	public void RightArrow()
    {
		RightArrowEvent();
    }

	/// <summary>
	/// Left (previous genius) arrow button handler.
	/// </summary>
	/// <returns>None.</returns>
	public void LeftArrow()
    {
		LeftArrowEvent();
    }

	/// <summary>
	/// Right (next genius) arrow button enter event handler.
	/// </summary>
	/// <returns>None.</returns>
	public void RightArrowEnter()
    {
		// Enter and exit are separate events so the owner can show and hide hover feedback for
		// each arrow.
		RightArrowEnterEvent();
	}

	/// <summary>
	/// Right (next genius) arrow button exit event handler.
	/// </summary>
	/// <returns>None.</returns>
	public void RightArrowExit()
    {
		RightArrowExitEvent();
	}

	/// <summary>
	/// Left (previous genius) arrow button enter event handler.
	/// </summary>
	/// <returns>None.</returns>
	public void LeftArrowEnter()
	{
		LeftArrowEnterEvent();
	}

	/// <summary>
	/// Left (previous genius) arrow button exit event handler.
	/// </summary>
	/// <returns>None.</returns>
	public void LeftArrowExit()
    {
		LeftArrowExitEvent();
	}

	#region Events

	public event CloseItemInfoDelegate CloseItemInfoEvent;
	public delegate void CloseItemInfoDelegate();

	public event PutOnDelegate PutOnEvent;
	public delegate void PutOnDelegate();

	public event PutOffDelegate PutOffEvent;
	public delegate void PutOffDelegate();

	public event ChooseEquippedItemDelegate ChooseEquippedItemEvent;
	public delegate void ChooseEquippedItemDelegate(int itemIndex);

	public event DragingEquippedItemDelegate DragingEquippedItemEvent;
	public delegate void DragingEquippedItemDelegate(int itemIndex);

	public event DragEndForEquippedItemDelegate DragEndForEquippedItemEvent;
	public delegate void DragEndForEquippedItemDelegate(int itemIndex);

	public event InfoButtonDelegate InfoButtonEvent;
	public delegate void InfoButtonDelegate();

	/// <summary>
	/// This event uses InfoButtonDelegate, so subscribers need a parameterless void method.
	/// </summary>
	public event InfoButtonDelegate ChangeGeniusEvent;
	public delegate void ChangeGeniusDelegate();

	public event BackButtonDelegate BackButtonEvent;
	public delegate void BackButtonDelegate();

	public event RightArrowDelegate RightArrowEvent;
	public delegate void RightArrowDelegate();

	public event LeftArrowDelegate LeftArrowEvent;
	public delegate void LeftArrowDelegate();

	public event RightArrowEnterDelegate RightArrowEnterEvent;
	public delegate void RightArrowEnterDelegate();

	public event LeftArrowEnterDelegate LeftArrowEnterEvent;
	public delegate void LeftArrowEnterDelegate();

	public event RightArrowExitDelegate RightArrowExitEvent;
	public delegate void RightArrowExitDelegate();

	public event LeftArrowExitDelegate LeftArrowExitEvent;
	public delegate void LeftArrowExitDelegate();

	#endregion
}
