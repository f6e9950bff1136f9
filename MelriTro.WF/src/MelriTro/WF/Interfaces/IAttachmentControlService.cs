/*
 * Builds attachment markup from attachment XML, with a flag for repeating attachments, and
 * separately returns the attachment validations as a string.
 */
using MelriTro.WF.Services;
using MelriTro.Workflow.Shared.Models.Forms;

namespace MelriTro.WF.Interfaces
{
	public interface IAttachmentControlService
	{
		AttachmentsInfo GetAttachmentsMarkup(FormZombie fz, string theAttachmentXml, bool isRepeatingAttachmentSupported);
		string GetAttachmentValidations(FormZombie fz);
	}
}
