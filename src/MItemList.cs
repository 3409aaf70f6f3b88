using System.Collections.Generic;

namespace SyLib{
	/// <summary>
	/// The children of an item.
	/// </summary>
	public class MItemList : List<MItem>{
		public MItemList(){
		}

		public MItemList(IEnumerable<MItem> items) : base(items){
		}

		/// <summary>
		/// A list of count null slots, to be filled by index.
		/// </summary>
		public MItemList(int count) : base(new MItem[count]){
		}
	}
}
