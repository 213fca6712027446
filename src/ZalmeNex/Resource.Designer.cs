#pragma warning disable 1591

namespace ZalmeNex {
	
	
	public partial class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant {
	}
}
#pragma warning restore 1591
