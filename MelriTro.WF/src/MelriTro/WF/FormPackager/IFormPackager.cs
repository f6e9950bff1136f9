/*
 * Declares how a form package is built, either from form, attachment and process XML passed in
 * directly or from a list item found by URL and reference id. Each build returns a
 * FormPackagerResults.
 */
namespace MelriTro.WF.FormPackager
{
	public interface IFormPackager
	{
		FormPackagerResults CreatePackageFromXml(string theUrl, string theFormXml, string theAttachmentXml, string theProcessXml, string theProcessXslFilename, string theReferenceId, string theViewName, bool theAutoTransformToReadOnly, bool useDefaultView, bool theEmbeddImagesInline);
		FormPackagerResults CreatePackageFromListItem(string theUrl, string theReferenceId, string theProcessXml, string theProcessXslFilename, string theViewName, bool theIncludeAttachments, bool theAutoTransformToReadOnly, bool useDefaultView, bool theEmbeddImagesInline);
		/// <summary>
		/// Same as the overload above, but without process XML or an XSL filename.
		/// </summary>
		FormPackagerResults CreatePackageFromListItem(string theUrl, string theReferenceId, string theViewName, bool theIncludeAttachments, bool theAutoTransformToReadOnly, bool useDefaultView, bool theEmbeddImagesInline);
		string GetDefaultExt();
	}
}
