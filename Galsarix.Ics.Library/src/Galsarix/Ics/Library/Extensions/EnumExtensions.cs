using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Galsarix.Ics.Library
{
	public static class EnumExtensions
	{
		/// <summary>
		/// The value of the member's [EnumMember]; without one, the member name, or an exception
		/// when throwIfMissing is set.
		/// </summary>
		public static string GetEnumMemberValue(this Enum value, bool throwIfMissing)
		{
			var name = value.ToString();
			var attribute = value.GetType().GetField(name)?.GetCustomAttributes(typeof(EnumMemberAttribute), false).OfType<EnumMemberAttribute>().FirstOrDefault();
			if (attribute?.Value != null) return attribute.Value;
			if (throwIfMissing) throw new InvalidOperationException($"{value.GetType().Name}.{name} has no EnumMember value");
			return name;
		}
	}
}
