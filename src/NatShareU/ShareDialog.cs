/*
 * Declares ShareCallback, a delegate that takes no arguments and returns nothing.
 */
using Facebook.MiniJSON;

namespace NatShareU
{
    public delegate void ShareCallback();
}
