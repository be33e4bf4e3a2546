#pragma warning disable 1591

namespace BCard.Droid {
	
	
	/// <summary>
	/// Contains references to all xml and string resources
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f080000
			public const int ic_wallet = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int icon = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int Loyalty = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int tb_about = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int tb_alerts = 2131230724;
			
			// aapt resource value: 0x7f080005
			public const int tb_bcard = 2131230725;
			
			// aapt resource value: 0x7f080006
			public const int tb_contacts = 2131230726;
			
			// aapt resource value: 0x7f080007
			public const int tb_home = 2131230727;
			
			// aapt resource value: 0x7f080008
			public const int tb_outlets = 2131230728;
			
			// aapt resource value: 0x7f080009
			public const int tb_profile = 2131230729;
			
			// aapt resource value: 0x7f08000a
			public const int zentador_notification_icon = 2131230730;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f0c0000
			public const int Tabbar = 2131492864;
			
			// aapt resource value: 0x7f0c0001
			public const int Toolbar = 2131492865;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		public partial class Styleable {
			
			private Styleable() {
			}
		}
		
		public partial class Xml {
			
			// aapt resource value: 0x7f120000
			public const int file_paths = 2131886080;
			
			// aapt resource value: 0x7f120001
			public const int image_share_filepaths = 2131886081;
			
			// aapt resource value: 0x7f120002
			public const int standalone_badge = 2131886082;
			
			// aapt resource value: 0x7f120003
			public const int standalone_badge_gravity_bottom_end = 2131886083;
			
			// aapt resource value: 0x7f120004
			public const int standalone_badge_gravity_bottom_start = 2131886084;
			
			// aapt resource value: 0x7f120005
			public const int standalone_badge_gravity_top_start = 2131886085;
			
			// aapt resource value: 0x7f120006
			public const int standalone_badge_offset = 2131886086;
			
			// aapt resource value: 0x7f120007
			public const int xamarin_essentials_fileprovider_file_paths = 2131886087;
            static Xml()
			{
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
