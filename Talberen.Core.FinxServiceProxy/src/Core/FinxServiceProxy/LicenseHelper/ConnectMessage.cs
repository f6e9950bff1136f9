using System;

namespace Talberen.Core.FinxServiceProxy.LicenseHelper
{
	/// <summary>
	/// Connect message details.
	/// </summary>
	public class ConnectMessage
	{
		/// <summary>
		/// Fields start as empty strings and DateTime.MinValue, so an unset message never returns
		/// null text or type.
		/// </summary>
		private string messageType = string.Empty;
		private string messageText = string.Empty;
		private DateTime creationDate = DateTime.MinValue;

		/// <summary>
		/// Message text.
		/// </summary>
		public virtual string MessagesText
		{
			get { return this.messageText; }
			set { this.messageText = value; }
		}

		/// <summary>
		/// Message type.
		/// </summary>
		public virtual string MessageType
		{
			get { return this.messageType; }
			set { this.messageType = value; }
		}

		/// <summary>
		/// Message creation date.
		/// </summary>
		public virtual DateTime CreationDateTimeOffset
		{
			get { return this.creationDate; }
			set { this.creationDate = value; }
		}

		
	}
}
