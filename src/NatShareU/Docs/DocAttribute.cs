/*
 * Documentation marker for types, methods, properties and fields that takes one or two string
 * keys, which its constructors discard; allowed once per target.
 */
using System;

namespace NatShareU.Docs
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class DocAttribute : Attribute
	{
		public DocAttribute(string descriptionKey)
		{
		}

		public DocAttribute(string summaryKey, string descriptionKey)
		{
		}
	}
}
