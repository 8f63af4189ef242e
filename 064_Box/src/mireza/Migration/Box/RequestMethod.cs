/*
 * Defines the two request methods, Get and Post.
 */
using mireza.Migration.Core.Exceptions;
using Newtonsoft.Json;
using NLog;

namespace mireza.Migration.Box
{
    public enum RequestMethod
    {
        Get,
        Post
    }
}
