using System;

namespace Galsarix.Ics.Library
{
	public static class ActionExtensions
	{
		/// <summary>
		/// Runs the action on the object and gives the object back: new T { ... }.Apply(t => ...).
		/// </summary>
		public static T Apply<T>(this T item, Action<T> action)
		{
			action(item);
			return item;
		}
	}
}
