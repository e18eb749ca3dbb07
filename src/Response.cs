/*
 * A serializable reply shape with an integer status, a message and a data payload kept as a
 * string.
 */
using System;

[Serializable]
public class Response
{
    public int status;
    public string message;
    public string data;
}
