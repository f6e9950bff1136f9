/*
 * Constant handshake identifiers, a whisper string and a maximum word count of five.
 */
namespace MelriTro.SharedInfra.Constant
{
    public class HandshakeConstant
    {
        public const string FinxSeriesIdentifier = "h1";
        public const string FinxEncryptionIdentifier = "h2";

        public const string HandshakeWhisper = @"HANDSHAKE_WHISPER_PLACEHOLDER";

        public const int MaxWordCount = 5;
    }
}
