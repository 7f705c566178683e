/*
 * Kinds of modal picker; Custom is the only one defined.
 */
namespace ZalraVan.Mono.Views.Components.ModalPicker
{
	public enum ModalPickerType
	{
		Custom
	}
}
