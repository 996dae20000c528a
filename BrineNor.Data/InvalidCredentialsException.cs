/*
 * Declares a serializable exception that adds no state of its own; every constructor passes its
 * arguments unchanged to the matching BrineNorDataException constructor.
 */
using System;
using System.Runtime.Serialization;

namespace BrineNor.Data {
    /// <summary>
    /// Derives from BrineNorDataException, so handlers catching the base type also receive
    /// credential failures.
    /// </summary>
    [Serializable]
    public class InvalidCredentialsException : BrineNorDataException {
        #region Construction

        public InvalidCredentialsException() {
        }

        public InvalidCredentialsException(string message)
            : base(message) {
        }

        public InvalidCredentialsException(string message, Exception innerException)
            : base(message, innerException) {
        }

        #endregion

        #region Protected Construction

        /// <summary>
        /// The runtime calls this when deserializing; a [Serializable] exception without it cannot
        /// be restored from its SerializationInfo.
        /// </summary>
        protected InvalidCredentialsException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        #endregion
    }
}
