using System;

namespace RSG
{
    /// <summary>
    /// Provides additional event data for the ExceptionHandler.
    /// </summary>
    public class ExceptionEventArgs : System.EventArgs
    {
        /// <summary>
        /// Gets the exception.
        /// </summary>
        /// <value>The exception.</value>
        public System.Exception Exception
        {
            // Set only in the constructor and read-only from outside.
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="RSG.ExceptionEventArgs"/> class with the specified exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        internal ExceptionEventArgs( System.Exception exception )
        {
            Exception = exception;
        }
    }
}
