/*
 * Data contract that carries an error message as a serializable fault.
 */
using System.Runtime.Serialization;

namespace MelriTro.UG.ConnectServiceChannel
{
    [DataContract]
   public class InvalidParameterFault
    {
        /// <summary>
        /// Error Message
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; set; }
    }
}
