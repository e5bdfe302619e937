/*
 * Keeps an obsolete subclass of InfoEasyFileReader that adds no members.
 */
using System;

namespace Galsarix.Ics.FileFormats.InfoEasy
{
	[Obsolete]
	public class InfoEasyFileReader2 : InfoEasyFileReader
	{
	}
}
