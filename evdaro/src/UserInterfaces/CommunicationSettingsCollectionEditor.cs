using System;
using System.ComponentModel.Design;
using System.Drawing.Design;

namespace evdaro.UserInterfaces
{
	/// <summary>
	/// Provides the Collection Editor for evdaro.Communication.CommunicationSettings.
	/// </summary>
	public class CommunicationSettingsCollectionEditor : CollectionEditor
	{
		/// <summary>
		/// This field is replaced on every EditValue call. It holds only the most recent dialog.
		/// </summary>
		private CommunicationSettingsCollection collectionForm;

		/// <summary>
		/// Returns an instance of this class
		/// </summary>
		/// <param name="type">The type of the collection to edit.</param>
		public CommunicationSettingsCollectionEditor(Type type)
			: base(type) { }

		/// <summary>
		/// Returns the style of the editor
		/// </summary>
		/// <param name="context">ITypeDescriptorContext.</param>
		/// <returns>The style.</returns>
		public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
		{
			// Modal makes the property grid show a button that opens a dialog, rather than a
			// drop-down.
			return UITypeEditorEditStyle.Modal;
		}

		/// <summary>
		/// Sets the value and opens the collection editor.
		/// </summary>
		/// <param name="context">ITypeDescriptorContext.</param>
		/// <param name="provider">IServiceProvider.</param>
		/// <param name="value">Object.</param>
		/// <returns>The updated value.</returns>
		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// The `as` cast gives null when the value is not a settings array, and the dialog then
			// receives null.
			using (collectionForm = new CommunicationSettingsCollection(value as evdaro.Communication.CommunicationSettings[]))
			{
				collectionForm.ShowDialog();
				// The result is returned however the dialog was closed. The caller stores whatever
				// GetCommunicationSettings yields.
				return collectionForm.GetCommunicationSettings();
			}
		}
	}
}
