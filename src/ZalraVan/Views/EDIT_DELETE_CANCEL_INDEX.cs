namespace ZalraVan.Views
{
	/// <summary>
	/// Buttons of the payment action sheet (PaymentTableDataSource), in the order they are added.
	/// </summary>
	public enum EDIT_DELETE_CANCEL_INDEX
	{
		/// <summary>
		/// Values are the button indexes, so order and numbers must change together.
		/// </summary>
		EDIT = 0,
		DELETE = 1,
		CANCEL = 2
	}
}
