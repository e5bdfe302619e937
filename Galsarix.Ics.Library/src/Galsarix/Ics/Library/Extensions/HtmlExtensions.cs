using System.Text.RegularExpressions;

namespace Galsarix.Ics.Library
{
	public static class HtmlExtensions
	{
		/// <summary>
		/// The text without its HTML tags (&lt;br/&gt;, &lt;b&gt;...); null stays null.
		/// </summary>
		public static string RemoveHtmlTags(this string text) => text == null ? null : Regex.Replace(text, "<[^>]*>", "");
	}
}
