/*
 * Delegate signature for a handler that receives a reported exception.
 */
using System;

internal delegate void ErrorCallback(Exception exception);
