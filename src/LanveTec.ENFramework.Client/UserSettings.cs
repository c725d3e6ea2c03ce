using System.Configuration;
using System.Drawing;

namespace LanveTec.ENFramework.Client
{
	/// <summary>
	/// The settings that the client keeps for each user between runs.
	/// </summary>
	internal sealed class UserSettings : ApplicationSettingsBase
	{
		private static UserSettings defaultInstance = (UserSettings)Synchronized(new UserSettings());

		public static UserSettings Default
		{
			get { return defaultInstance; }
		}

		/// <summary>
		/// Where the box properties form was last shown; (0, 0) until it has been.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("0, 0")]
		public Point BoxPropertiesFormLocation
		{
			get { return (Point)this["BoxPropertiesFormLocation"]; }
			set { this["BoxPropertiesFormLocation"] = value; }
		}
	}
}
