/*
 * Empty class with only a public no-argument constructor; holds no data.
 */
namespace com.dorbeza.meposconnect.qms.identifiers {
	class GBEArticleDescriptor
	  {
		public GBEArticleDescriptor() {
		}
	}
}
