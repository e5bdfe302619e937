/*
 * A shared helper that throws an InvalidOperationException with no message.
 */
using System;

internal static class ThrowHelper
{
    internal static void ThrowInvalidOperationException() => throw new InvalidOperationException();
}
