namespace Dalnorex.Utility
{
	using System;

	/// <summary>
	/// Extension helpers that let a possibly null delegate be called without a null check at each
	/// call site.
	/// </summary>
	public static class ActionExtensions
	{
		/// <summary>
		/// Safely invokes an action with the specified argument.  If the action object is null, skip the call.
		/// </summary>
		/// <typeparam name="TArgType">The type of the argument for the action.</typeparam>
		/// <param name="arg">The argument to pass to the action.</param>
		public static void SafeInvoke<TArgType>(this Action<TArgType> _this, TArgType arg)
		{
			if (_this != null)
				_this(arg);
		}

		/// <summary>
		/// Safely invokes an action.  If the action object is null, skip the call.
		/// </summary>
		public static void SafeInvoke(this Action _this)
		{
			if (_this != null)
				_this();
		}
	}
}
