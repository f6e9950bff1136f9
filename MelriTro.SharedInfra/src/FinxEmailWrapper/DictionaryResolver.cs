/*
 * Replaces placeholder keys in a message with values from a dictionary supplied at construction,
 * for building email text.
 */
using System;
using System.Collections.Generic;
using MelriTro.SharedInfra.IFinxEmailWrapper;

namespace MelriTro.SharedInfra.FinxEmailWrapper
{
    public class DictionaryResolver : IMessageResolver
    {
        Dictionary<string, string> variableDictionary = null;

        public DictionaryResolver(Dictionary<string, string> variableDictionary)
        {
            this.variableDictionary = variableDictionary;
        }

        /// <summary>
        /// Replaces every dictionary key found in the message with its value
        /// </summary>
        public string ResolveMessage(string Message)
        {
            // Keys are applied in the dictionary's enumeration order with case-sensitive Replace,
            // so a value that contains another key may be replaced again by a later entry.
            foreach (var entry in variableDictionary)
            {
                if (Message.Contains(entry.Key))
                {
                    Message = Message.Replace(entry.Key, entry.Value);
                }
            }
            return Message;
        }
    }
}
