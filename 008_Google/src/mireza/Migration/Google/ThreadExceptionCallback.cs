/*
 * Delegate type that receives an Exception and returns nothing.
 */
using System;

namespace mireza.Migration.Google
{
    public delegate void ThreadExceptionCallback(Exception ex);
}
