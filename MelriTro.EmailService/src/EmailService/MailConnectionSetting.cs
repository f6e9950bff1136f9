/*
 * Base for per-server-type connection settings, identified by a type name.
 */
namespace MelriTro.EmailService
{
    public abstract class MailConnectionSetting
    {
        public abstract string MailServerType { get; }

    }
}
