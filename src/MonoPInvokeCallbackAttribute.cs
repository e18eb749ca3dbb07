/*
 * Marker attribute that takes a Type; its constructor keeps nothing, so it only tags the code it
 * is applied to.
 */
using System;

public sealed class MonoPInvokeCallbackAttribute : Attribute
{
	public MonoPInvokeCallbackAttribute(Type type)
	{
	}
}
