/*
 * A Translatable for screen names: when the name is blank, it falls back to a numbered label built
 * from Session.Screen.
 */
using Calrevel.Web.Language;

namespace Calrevel.Connect.Localisation
{
	public class ScreenNameTranslatable : Translatable
	{
		private readonly int? _screenNumber;

		public ScreenNameTranslatable(string screenName, string screenNameAlt, int? screenNumber)
			: base(screenName, screenNameAlt)
		{
			_screenNumber = screenNumber;
		}

		/// <summary>
		/// For example, a blank name with screen number 3 gives "Screen 3" under the default text,
		/// while a blank name with no number gives null.
		/// </summary>
		public override string GetTranslation(bool isPrimaryLang = true)
		{
			string screenName = base.GetTranslation(isPrimaryLang);
			if (!string.IsNullOrWhiteSpace(screenName))
			{
				return screenName;
			}

			if (_screenNumber == null)
			{
				return null;
			}

			return string.Format(Session.Screen, _screenNumber);
		}
	}
}
