using UIKit;
using au.com.pelreza.mobile.codetablemanagement;

namespace ZalraVan.Views.DataPickers
{
	/// <summary>
	/// Picker model listing the values of a code table; SelectedCode stays null until a row is selected.
	/// </summary>
	public class CodeData : UIPickerViewModel
	{
		/// <summary>
		/// Rows index straight into this array, so it must not change while a picker shows it.
		/// </summary>
		protected readonly Code[] codes;

		public Code SelectedCode { get; private set; }

		public CodeData (Code[] codes)
		{
			this.codes = codes;
		}

		public override nint GetComponentCount (UIPickerView uipv)
		{
			return 1;
		}

		public override nint GetRowsInComponent (UIPickerView uipv, nint comp)
		{
			return codes == null ? 0 : codes.Length;
		}

		public override string GetTitle (UIPickerView uipv, nint row, nint comp)
		{
			return codes [(int)row].Value;
		}

		public override void Selected (UIPickerView uipv, nint row, nint comp)
		{
			// A null array or an out-of-range row leaves the previous selection in place.
			if (codes != null && row < codes.Length) {
				SelectedCode = codes [(int)row];
			}
		}
	}
}
