/*
 * Carries a serializable request for a workflow graphic: node names to highlight and a requested
 * size, either or both. Constructors leave whatever they skip unset, so nodes stay null and the
 * size stays Size.Empty (0 by 0).
 */
using System;
using System.Drawing;

namespace MelriTro.ComposerFormPackager
{
	[Serializable]
	public class WorkflowGraphicPackagerDirective
	{

		private string [] highlightedNodes;
		private Size requestedSize;

		public WorkflowGraphicPackagerDirective(string [] theHighlightedNodes)
		{
			highlightedNodes = theHighlightedNodes;
		}

		public WorkflowGraphicPackagerDirective(Size theRequestedSize)
		{
			requestedSize = theRequestedSize;
		}

		public WorkflowGraphicPackagerDirective(string[] theHighlightedNodes, Size theRequestedSize)
		{
			highlightedNodes = theHighlightedNodes;
			requestedSize = theRequestedSize;
		}

		public string [] HighlightedNodes { get { return highlightedNodes; } set { highlightedNodes = value; } }
		public Size RequestedSize { get { return requestedSize; } set { requestedSize = value; } }
    
	}
}
