/*
 * Names two kinds of content stream: one held in memory, one in a file.
 */
using System;

namespace mireza.Common
{
    public enum ContentStreamType
    {
        Memory,
        File
    }
}
