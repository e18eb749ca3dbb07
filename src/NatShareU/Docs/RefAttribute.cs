/*
 * Repeatable documentation marker that takes any number of key strings, all discarded by its
 * constructor; it applies to types and their members.
 */
using System;

namespace NatShareU.Docs
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public sealed class RefAttribute : Attribute
	{
		public RefAttribute(params string[] keys)
		{
		}
	}
}
