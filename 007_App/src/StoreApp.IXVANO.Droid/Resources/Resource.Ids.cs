// The Resource ids that Android's build (aapt, then Xamarin.Android's Resource.designer.cs) generates from the
// res/ files beside this one; written here because no Android build runs. Regenerate: aapt package -m -J <dir>
// -M 007_App/AndroidManifest.xml -S 007_App/src/StoreApp.IXVANO.Droid/Resources -I framework-res.apk (Debian: aapt, android-framework-res).
namespace StoreApp.IXVANO.Droid
{
	public partial class Resource
	{
		public partial class Attribute
		{
			// aapt resource value: 0x7F010000
			public const int isStoreAppMainThemeForPhone = 2130771968;
		}
		
		public partial class Id
		{
			// aapt resource value: 0x7F060000
			public const int android_backbutton_miManageApps = 2131099648;
			
			// aapt resource value: 0x7F060001
			public const int android_backbutton_miUpdate = 2131099649;
		}
		
		public partial class Layout
		{
			// aapt resource value: 0x7F020000
			public const int android_layout_control_shell_tabs = 2130837504;
			
			// aapt resource value: 0x7F020001
			public const int android_layout_control_shell_toolbars = 2130837505;
		}
		
		public partial class Menu
		{
			// aapt resource value: 0x7F050000
			public const int android_backbutton = 2131034112;
		}
		
		public partial class String
		{
			// aapt resource value: 0x7F030000
			public const int app_name = 2130903040;
			
			// aapt resource value: 0x7F030001
			public const int description = 2130903041;
		}
		
		public partial class Style
		{
			// aapt resource value: 0x7F040001
			public const int MainTheme = 2130968577;
			
			// aapt resource value: 0x7F040000
			public const int OldSplashTheme = 2130968576;
		}
	}
}
