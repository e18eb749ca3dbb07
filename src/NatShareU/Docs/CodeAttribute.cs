/*
 * Repeatable documentation marker that takes one key string, which its constructor discards; a
 * single target may carry several of these.
 */
using System;

namespace NatShareU.Docs
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public sealed class CodeAttribute : Attribute
	{
		public CodeAttribute(string key)
		{
		}
	}
}
