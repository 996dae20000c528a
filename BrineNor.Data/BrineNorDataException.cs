/*
 * Defines a serializable exception type whose message and inner-exception constructors pass their
 * arguments straight to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace BrineNor.Data {
    [Serializable]
    public class BrineNorDataException : Exception {
        #region Construction

        public BrineNorDataException() {
        }

        public BrineNorDataException(string message)
            : base(message) {
        }

        public BrineNorDataException(string message, Exception innerException)
            : base(message, innerException) {
        }

        #endregion

        #region Protected Construction

        /// <summary>
        /// The runtime uses this to rebuild the exception when it is deserialized.
        /// </summary>
        protected BrineNorDataException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        #endregion
    }
}
