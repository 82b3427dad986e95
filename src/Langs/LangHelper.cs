/*
 * Looks up a localized string for the executing assembly by building an
 * "assembly:resourceFile:key" id and resolving it through a WPFLocalizeExtension LocExtension;
 * addSpaceAfter appends one space.
 */
using System.Reflection;
using WPFLocalizeExtension.Extensions;

namespace HOPE5000.Langs
{
	public static class LangHelper
	{
		public static string GetLocalizedString(string key, string resourceFileName = "Lang", bool addSpaceAfter = false)
		{
			string outputString = string.Empty;
			string name = Assembly.GetExecutingAssembly().GetName().Name;
			string dictionaryId = name + ":" + resourceFileName + ":" + key;
			LocExtension locExtension = new LocExtension(dictionaryId);
			locExtension.ResolveLocalizedValue(out outputString);

			if (addSpaceAfter)
			{
				outputString += " ";
			}

			return outputString;
		}
	}
}
