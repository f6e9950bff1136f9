/*
 * Upper-case full .NET type names. For example, String equals typeof(string).FullName in upper
 * case.
 */
using System;

namespace Talberen.ralneDor.ApplicationPages.Common
{
	public struct ValueDataType
	{
		public const string String = "SYSTEM.STRING";
		public const string Int32 = "SYSTEM.INT32";
		public const string Boolean = "SYSTEM.BOOLEAN";
	}
}
