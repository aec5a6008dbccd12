/*
 * Builds a debug menu at runtime by cloning a hidden button prefab: first one button per Navs
 * entry that pushes that menu, then one per test method found by reflection on TestFunctions.
 * Awake creates every button through AddButton. AddButton places each clone in a row or column by
 * its index and wires its navigation links so the buttons form a loop. The first button added
 * becomes the menu's initial selection.
 */
using System.Collections.Generic;
using System;
using System.Reflection;
using UnityEngine;

public class DebugAutoMenu : MonoBehaviour
{
	/// <summary>
	/// LR lays buttons out left to right and links them with LinkLeft/LinkRight; TB stacks them
	/// downward with LinkUp/LinkDown.
	/// </summary>
	public enum eLayout
	{
		LR,
		TB,
	}

	public eLayout Layout;
	public GWMenu[] Navs;
	public GWButton ButtonPrefab;
	public GWMenu Menu;
	public GameObject ButtonParent;

	public Vector3 StartOffset;

	public List<GWButton> Buttons { get; private set; }
	public GWButton FirstRegularMenuButton;
	public GWButton LastRegularMenuButton;
	private GWButton MostRecentAddedButton { get; set; }

	public TestFns TestFunctions;

	public void GotoNav()
	{
		GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(Navs[0]);
	}

	private void Awake()
	{
		// Buttons used by itself
		ButtonPrefab.gameObject.SetActive(false);
		// The list must exist before any AddButton call, because AddButton reads its Count to
		// place each clone.
		Buttons = new List<GWButton>();

		foreach ( GWMenu nav in Navs )
		{
			// Every nav button pushes the nav that named the button.
			GWMenu target = nav;
			// Copying nav into a local gives each lambda its own target, whatever the compiler's
			// scoping of the foreach variable.
			EventDelegate.Callback cb = () => GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(target);
			AddButton(nav.name, new EventDelegate(cb));
		}

		// Reflection to get all methods on this object
		// https://msdn.microsoft.com/en-us/library/aa969778(v=vs.140).aspx
		MethodInfo[] methods = TestFunctions.GetTestFunctions();
		foreach ( MethodInfo method in methods )
		{
			// https://msdn.microsoft.com/en-us/library/2aewhsab(v=vs.110).aspx
			try
			{
				// Binds the method by name to TestFunctions as a parameterless callback; a method
				// with another signature throws here, and the empty catch skips it, so it gets no
				// button.
				EventDelegate.Callback cb = (EventDelegate.Callback)Delegate.CreateDelegate(typeof(EventDelegate.Callback), TestFunctions, method.Name);
				AddButton(method.Name, new EventDelegate(cb));
			}
			catch ( Exception )
			{
			}
		}
	}

	private GWButton AddButton(string label, EventDelegate onClick)
	{
		GWButton b = this.ButtonParent.InstantiateChild<GWButton>(this.ButtonPrefab);
		b.gameObject.SetActive(true);

		if ( Layout == eLayout.LR )
		{
			// The offset grows with the count before this button is added: with a 100-wide
			// background, the third button (Count 2) sits 210 units right of StartOffset.
			b.transform.localPosition += StartOffset + (Vector3.right * (b.Background.width + 5) * Buttons.Count);
		}
		else if ( Layout == eLayout.TB )
		{
			b.transform.localPosition += StartOffset + (Vector3.down * (b.Background.height + 5) * Buttons.Count);
		}

		Buttons.Add(b);

		// Closes the loop. The previous button, or any preset LastRegularMenuButton for the very
		// first, links forward to the new one, and the first button links back to it. With three
		// buttons A, B, C this gives A→B→C→A forward and the reverse backward.
		if ( this.MostRecentAddedButton != null )
		{
			if ( Layout == eLayout.LR )
			{
				MostRecentAddedButton.LinkRight = b;
			}
			else if ( Layout == eLayout.TB )
			{
				MostRecentAddedButton.LinkDown = b;
			}
		}
		else if ( LastRegularMenuButton != null )
		{
			if ( Layout == eLayout.LR )
			{
				LastRegularMenuButton.LinkRight = b;
			}
			else if ( Layout == eLayout.TB )
			{
				LastRegularMenuButton.LinkDown = b;
			}
		}

		if ( FirstRegularMenuButton != null )
		{
			if ( Layout == eLayout.LR )
			{
				FirstRegularMenuButton.LinkLeft = b;
			}
			else if ( Layout == eLayout.TB )
			{
				FirstRegularMenuButton.LinkUp = b;
			}
		}

		if ( Layout == eLayout.LR )
		{
			b.LinkLeft = (MostRecentAddedButton == null) ? LastRegularMenuButton : MostRecentAddedButton;
			b.LinkRight = FirstRegularMenuButton;
		}
		else if ( Layout == eLayout.TB )
		{
			b.LinkUp = (MostRecentAddedButton == null) ? LastRegularMenuButton : MostRecentAddedButton;
			b.LinkDown = FirstRegularMenuButton;
		}

		MostRecentAddedButton = b;

		b.name = label;
		b.Label.text = label;
		b.OnClick = new List<EventDelegate>();
		if ( onClick != null )
		{
			b.OnClick.Add(onClick);
		}

		// Only the first button added sets FirstRegularMenuButton and LastRegularMenuButton; later
		// buttons leave them alone, so the first stays the anchor of the loop.
		if ( FirstRegularMenuButton == null )
		{
			FirstRegularMenuButton = b;
			LastRegularMenuButton = b;
			this.Menu.InitialSelectedElement = b;
		}

		return b;
	}
}
