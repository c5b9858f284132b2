#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("StoreApp.IXVANO.Droid.Resource", IsApplication=true)]

namespace StoreApp.IXVANO.Droid
{
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
