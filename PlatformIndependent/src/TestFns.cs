/*
 * Base for sets of debug tests. OnGUI shows the requests and responses strings side by side.
 * GetTestFunctions lists the public methods a subclass adds, so DebugAutoMenu can make buttons for
 * them.
 */
using System;
using System.Reflection;
using UnityEngine;

public class TestFns : MonoBehaviour
{
	public string requests = string.Empty;
	public string responses = string.Empty;

	private void OnGUI()
	{
		float w = Screen.width;
		float h = Screen.height;
		float displayLeft = w * 0.1f;
		float displayTop = h * 0.4f;
		float displayWidth = w * 0.8f;
		float boxWidth = displayWidth * 0.5f;
		// On a 1000x800 screen both boxes start 320 down and are 400 wide and 240 high each; the
		// second starts at x 500.
		float boxHeight = h * 0.3f;

		UIHelper.TextBox( new Rect(displayLeft, displayTop, boxWidth, boxHeight), "requests", requests);
		UIHelper.TextBox( new Rect(displayLeft + boxWidth, displayTop, boxWidth, boxHeight), "responses", responses);
	}

	public MethodInfo[] GetTestFunctions()
	{
		MethodInfo[] methods = this.GetType().GetMethods();

		// GetMethods returns public methods, inherited ones included; dropping those declared by
		// the Unity base types, System.Object and TestFns leaves only the subclass's own.
		methods = Array.FindAll(methods, delegate (MethodInfo el) {
			return el.DeclaringType != typeof(MonoBehaviour)
			&&     el.DeclaringType != typeof(Component)
			&&     el.DeclaringType != typeof(Behaviour)
			&&     el.DeclaringType != typeof(UnityEngine.Object)
			&&     el.DeclaringType != typeof(System.Object)

			// Don't list base class
			&&     el.DeclaringType != typeof(TestFns);
			}
		);

		return methods;
	}
}
