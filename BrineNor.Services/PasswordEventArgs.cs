using System;

namespace BrineNor.Services
{
    /// <summary>
    /// Contains event data for password request events.
    /// </summary>
    public class PasswordEventArgs : EventArgs
    {
        public PasswordEventArgs()
        {
        }

        public PasswordEventArgs(string? password)
        {
            // Password has a public setter so an event handler can supply the value back to the
            // raiser.
            Password = password;
        }

        /// <summary>
        /// Requested password using unsecure string.
        /// </summary>
        public string? Password { get; set; }
    }
}
