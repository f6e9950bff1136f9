using System;
using MelriTro.SharedInfra.Models;

namespace MelriTro.SharedInfra.IFinxEmailWrapper
{
    /// <summary>
    /// Message Resolver interface to resolve keys in email subject and body.
    /// </summary>
    public interface IMessageResolver
    {
        /// <summary>
        /// This method is used to resolve keys in a given string.
        /// </summary>
        /// <param name="Message">Message with keys which need replacement.</param>
        /// <returns>Message whith keys replaced with value and empty otherwise.</returns>
        string ResolveMessage(string Message);
    }

  /// <summary>
  /// Sends templated mail; resolvers registered through RegisterMessageResolver fill the keys in
  /// subject and body.
  /// </summary>
  public interface IFinxEmailWrapper
  {
    /// <summary>
    /// This method is used to send Email to a user
    /// </summary>
    /// <param name="emailmodel">Email details</param>
    /// <param name="teamspaceID">Teamspace Id</param>
    /// <param name="tenantID">Tenant Id</param>
    /// <param name="MailServer">Mail Server</param>
    bool SendEMail(EmailModel emailmodel,Guid teamspaceID,Guid tenantID,string MailServer=null);
    /// <summary>
    /// Looks up a template by its name and a language code, which the short type keeps in line with
    /// the EnumLanguage values.
    /// </summary>
    GetAppTemplate GetTemplate(short language,string templateName);
    /// <summary>
    /// Register message Resolver to resolve keys in eamil subject and body.
    /// </summary>
    /// <param name="messageResolver">Message Resolver instance to register.</param>
    void RegisterMessageResolver(IMessageResolver messageResolver);
            /// <summary>
            /// This method is used to resolve keys in a given string.
            /// </summary>
            /// <param name="message">Message with keys which need replacement.</param>
            /// <returns>Message whith keys replaced with value and empty otherwise.</returns>
        string ResolveMessage(string message);
    }
}
