/*
 * Wraps a WFContext passed in through an internal constructor and returns it from GetContext;
 * Dispose releases nothing itself.
 */
using System;

namespace MelriTro.Workflow.Shared {
	public class ContextWrapper : IDisposable {
		private WFContext context;

		internal ContextWrapper(WFContext theContext) {
			context = theContext;			
		}

		public WFContext GetContext() {
			return context;
		}

		protected virtual void Dispose(bool disposing) {
			if (disposing) {
			}
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

	}
}
