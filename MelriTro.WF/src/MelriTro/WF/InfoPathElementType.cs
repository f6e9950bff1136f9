/*
 * Two-valued enum that tells a Group element apart from a Field element.
 */
namespace MelriTro.WF
{
	public enum InfoPathElementType
	{
		Group, Field
	}
}
