/*
 * Holds the target .xsn path and the root of the element tree that InfoPathGenerator visits;
 * neither can change after construction.
 */
using System;

namespace MelriTro.WF
{
    public class InfoPathGeneratorConfig
	{
		private String xsnFileName;
		private IInfoPathElement root;

		public InfoPathGeneratorConfig(String theXsnFileName, IInfoPathElement theRoot)
		{
			xsnFileName = theXsnFileName;
			root = theRoot;
		}

		public String XsnFileName
		{
			get { return xsnFileName; }
		}

		public IInfoPathElement Root
		{
			get { return root; }
		}
	}
}
