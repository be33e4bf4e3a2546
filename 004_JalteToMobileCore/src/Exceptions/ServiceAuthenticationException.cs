/*
 * An exception for authentication failures that carries an optional content string; the
 * parameterless constructor leaves Content null.
 */
using System;

namespace JalteTo.Mobile.Core.Exceptions
{
    public class ServiceAuthenticationException : Exception
    {
        public string Content { get; }

        public ServiceAuthenticationException()
        {
        }

        public ServiceAuthenticationException(string content)
        {
            Content = content;
        }
    }
}
