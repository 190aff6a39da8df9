#pragma warning disable CS1591

namespace App
{
    using System;
    using System.Net;
    
    /// <summary>
    /// Provides data for an event concerning an HTTP request.
    /// </summary>
    internal class RequestEventArgs : EventArgs
    {
        /// <summary>
        /// The HTTP request.
        /// </summary>
        internal HttpWebRequest httpRequest;
    
        /// <summary>
        /// Initializes a new instance of the <see cref="RequestEventArgs"/> class.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        internal RequestEventArgs(HttpWebRequest httpRequest) 
        {
            // The reference is stored as given, with no null check, so a null request reaches
            // handlers as a null Request.
            this.httpRequest = httpRequest;
        }
    
        /// <summary>
        /// Gets the HTTP request.
        /// </summary>
        /// <value>The HTTP request.</value>
        public HttpWebRequest Request 
        {
            // Handlers get the same request object the raiser holds, so any settings they change
            // apply to that request.
            get { return httpRequest; }
        }
    }
}
