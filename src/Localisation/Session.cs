/*
 * Supplies the shared "Screen {0}" label, which ScreenNameTranslatable fills in with a screen
 * number.
 */
using Calrevel.Web.Language;

namespace Calrevel.Connect.Localisation
{
	public static class Session
	{
		public static string Screen
		{
			get { return LanguageManager.GetText("Shared", "Screen", "Screen {0}"); }
		}
	}
}
